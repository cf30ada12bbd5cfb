/*
 * Backs finding and adding subjects. PopulateSubjects refills an autocomplete list from the
 * repository, and picking an entry opens that subject's results page. Adding a subject opens a
 * subject page, and its save event leads straight to the new subject's results.
 * InitialLabelVisible reports whether the list is empty.
 */
using System;
using System.Collections.Generic;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using HHDApp.Controls.AutoCompleteHelpers;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using HHDApp.Pages.SubjectPage;
using HHDApp.Pages.SubjectResultsPage;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace HHDApp.Pages.ManageSubjectsPage
{
	public class ManageSubjectsViewModel : BaseViewModel
	{
		#region Constructor
		public ManageSubjectsViewModel()
		{
			// Executing the search does nothing. The command only reports that it can run when the
			// text is non-empty.
			SearchCommand = new Command<string>((exec) =>
			{
			}, (canExec) =>
			{
				return !string.IsNullOrEmpty(canExec);
			});

			AddSubjectCommand = new Command(async (exec) =>
			{
				try
				{
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManageSubjectsPage), 1000))
						return;
					var viewModel = new SubjectViewModel();
					// This subscription lets a newly saved subject open its results page.
					// OnNewSubjectSaved removes the handler on its first call.
					viewModel.NewSubjectSaved += OnNewSubjectSaved;
					await Navigation.Push(ViewFactory.CreatePage(viewModel));
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
		}
		#endregion

		#region Fields
		private IAutoCompleteSearchObject selectedSubject;
		private ExtendedObservableCollection<IAutoCompleteSearchObject> subjectAutoCompleteViewItems = new ExtendedObservableCollection<IAutoCompleteSearchObject>();
		#endregion

		#region Properties
		public ICommand SearchCommand { get; private set; }
		public ICommand AddSubjectCommand { get; }
		public ExtendedObservableCollection<IAutoCompleteSearchObject> SubjectAutoCompleteViewItems
		{
			get => subjectAutoCompleteViewItems;
			set => SetProperty(ref subjectAutoCompleteViewItems, value);
		}
		public IAutoCompleteSearchObject SelectedSubject
		{
			get => selectedSubject;
			set
			{
				SetProperty(ref selectedSubject, value);
				if (value != null)
				{
					// Items are cast to SubjectAutoCompleteItem, so every entry placed in the list
					// must be of that type.
					ShowSubject((SubjectAutoCompleteItem)value);
				}
			}
		}
		public bool InitialLabelVisible => SubjectAutoCompleteViewItems.Count == 0;
		#endregion

		#region Methods
		public async Task PopulateSubjects()
		{
			try
			{
				// The existing collection is cleared and refilled, keeping the same instance bound
				// to the view. It is recreated only when it is null.
				if (SubjectAutoCompleteViewItems == null)
					SubjectAutoCompleteViewItems = new ExtendedObservableCollection<IAutoCompleteSearchObject>();
				else
					SubjectAutoCompleteViewItems.Clear();
				var subjects = await SubjectRepository.Instance.GetSortedSubjectAutoCompleteItems();
				SubjectAutoCompleteViewItems.AddRange(subjects);

				// InitialLabelVisible is computed from the count, so its change is raised by hand
				// after the refill. Resetting SelectedSubject to null afterwards opens no page.
				OnPropertyChanged(nameof(InitialLabelVisible));
				SelectedSubject = null;
			}
			catch (Exception ex)
			{
				if (!ApplicationHelpersLocal.HandleException(ex, true))
					throw;
			}
		}
		#endregion

		#region Private Methods
		private async void ShowSubject(SubjectAutoCompleteItem subject)
		{
			var viewModel = new SubjectResultsViewModel(subject.MySubject.Id);
			await Navigation.Push(ViewFactory.CreatePage(viewModel));
		}
		private async void OnNewSubjectSaved(object sender, int subjectId)
		{
			if (sender is SubjectViewModel viewModel)
				viewModel.NewSubjectSaved -= OnNewSubjectSaved;
			var subjectResultsViewModel = new SubjectResultsViewModel(subjectId);
			await Navigation.Push(ViewFactory.CreatePage(subjectResultsViewModel));
		}
		#endregion
	}
}
