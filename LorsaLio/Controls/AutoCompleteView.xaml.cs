/*
 * Provides a Xamarin.Forms view that joins a text entry, a search button and a suggestion list,
 * and filters a bound collection of suggestions as the user types. Typed text goes from
 * EntryTextChanged into the Text bindable property, whose change callback runs FilterItems; that
 * rebuilds FilteredSuggestions and shows or hides the list. Assigning Suggestions filters again
 * and subscribes to the collection, so later adds and removes are filtered against the current
 * Text too. Picking a suggestion sets SelectedItem and, when UpdateTextUponSelection is on, writes
 * the item's search string back into the entry. Most handlers pass exceptions to
 * ApplicationHelpers.HandleException, returning quietly when it returns true and rethrowing
 * otherwise.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;


namespace LorsaLio.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AutoCompleteView : ContentView
	{
		/// <summary>
		/// When true, tapping a suggestion also runs SearchCommand after the selection is applied,
		/// if CanExecute passes for the current Text; it defaults to false.
		/// </summary>
		public static readonly BindableProperty ExecuteOnSuggestionClickProperty = BindableProperty.Create(
			nameof(ExecuteOnSuggestionClick), typeof(bool), typeof(AutoCompleteView), false, BindingMode.OneWay);

		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
			nameof(Placeholder), typeof(string), typeof(AutoCompleteView), string.Empty, BindingMode.TwoWay, propertyChanged: PlaceHolderChanged);

		public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(
			nameof(SearchCommand), typeof(ICommand), typeof(AutoCompleteView), null, BindingMode.OneWay);

		public static readonly BindableProperty SelectedCommandProperty = BindableProperty.Create(
			nameof(SelectedCommand), typeof(ICommand), typeof(AutoCompleteView), null, BindingMode.OneWay);

		/// <summary>
		/// TwoWay, so a binding source sees taps on the list; its change callback can write the
		/// item's search string into the entry.
		/// </summary>
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
			nameof(SelectedItem), typeof(IAutoCompleteSearchObject), typeof(AutoCompleteView), null, BindingMode.TwoWay, propertyChanged: SelectedItemChanged);

		/// <summary>
		/// Registered under the name ShowSearchButton; its callback sets the button's visibility
		/// directly.
		/// </summary>
		public static readonly BindableProperty ShowSearchProperty = BindableProperty.Create(
			nameof(ShowSearchButton), typeof(bool), typeof(AutoCompleteView), true, BindingMode.TwoWay, propertyChanged: ShowSearchChanged);

		/// <summary>
		/// Its change callback assigns the value back through the Suggestions setter, so
		/// subscribing and filtering also happen when the value comes from a binding.
		/// </summary>
		public static readonly BindableProperty SuggestionsProperty = BindableProperty.Create(
			nameof(Suggestions), typeof(ObservableCollection<IAutoCompleteSearchObject>), typeof(AutoCompleteView), null, BindingMode.OneWay, propertyChanged: SuggestionsChanged);

		/// <summary>
		/// TwoWay; every change, including one pushed by EntryTextChanged, runs FilterItems with
		/// the new value.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(
			nameof(Text), typeof(string), typeof(AutoCompleteView), string.Empty, BindingMode.TwoWay, propertyChanged: TextChanged);

		public static readonly BindableProperty UpdateTextUponSelectionProperty = BindableProperty.Create(
			nameof(UpdateTextUponSelection), typeof(bool), typeof(AutoCompleteView), true, BindingMode.TwoWay, propertyChanged: UpdateTextUponSelectionChanged);

		private Style entryStackLayoutStyle;
		private Style entryStyle;
		private Style suggestionListStyle;
		private DataTemplate suggestionHeaderTemplate;
		private DataTemplate suggestionItemDataTemplate;

		public AutoCompleteView()
		{
			this.FilteredSuggestions = new ObservableCollection<IAutoCompleteSearchObject>();

			InitializeComponent();

			// The list starts visible while FilteredSuggestions is still empty; the first filter
			// pass decides its visibility after that.
			DisplayListbox(true);
		}

		/// <summary>
		/// Getter-only, so one instance lasts for the view's lifetime; FilterItems clears and
		/// refills it rather than replacing it.
		/// </summary>
		public ObservableCollection<IAutoCompleteSearchObject> FilteredSuggestions { get; }

		public bool ExecuteOnSuggestionClick
		{
			get { return (bool)GetValue(ExecuteOnSuggestionClickProperty); }
			set { SetValue(ExecuteOnSuggestionClickProperty, value); }
		}

		public string Placeholder
		{
			get { return (string)GetValue(PlaceholderProperty); }
			set { SetValue(PlaceholderProperty, value); }
		}

		public ICommand SearchCommand
		{
			get { return (ICommand)GetValue(SearchCommandProperty); }
			set { SetValue(SearchCommandProperty, value); }
		}

		public ICommand SelectedCommand
		{
			get { return (ICommand)GetValue(SelectedCommandProperty); }
			set { SetValue(SelectedCommandProperty, value); }
		}

		public IAutoCompleteSearchObject SelectedItem
		{
			get { return (IAutoCompleteSearchObject)GetValue(SelectedItemProperty); }
			set
			{
				// SetValue runs SelectedItemChanged before the list's own selection is touched
				// below.
				SetValue(SelectedItemProperty, value);

				// Force a reset to the UI if the value is set to null.
				if (value == null)
				{
					this.lstSuggestions.SelectedItem = null;
				}
			}
		}

		public bool ShowSearchButton
		{
			get { return (bool)GetValue(ShowSearchProperty); }
			set { SetValue(ShowSearchProperty, value); }
		}

		/// <summary>
		/// This property and the style and template properties after it are plain fields, not
		/// bindable properties; each setter raises PropertyChanged under its own name for anything
		/// bound to it.
		/// </summary>
		public Style EntryStackLayoutStyle
		{
			get { return entryStackLayoutStyle; }
			set
			{
				entryStackLayoutStyle = value;
				OnPropertyChanged(nameof(EntryStackLayoutStyle));
			}
		}

		public Style EntryStyle
		{
			get { return entryStyle; }
			set
			{
				entryStyle = value;
				OnPropertyChanged(nameof(EntryStyle));
			}
		}

		public Style SuggestionListStyle
		{
			get { return suggestionListStyle; }
			set
			{
				suggestionListStyle = value;
				OnPropertyChanged(nameof(SuggestionListStyle));
			}
		}

		public DataTemplate SuggestionHeaderTemplate
		{
			get { return suggestionHeaderTemplate; }
			set
			{
				suggestionHeaderTemplate = value;
				OnPropertyChanged(nameof(SuggestionHeaderTemplate));
			}
		}

		public DataTemplate SuggestionItemDataTemplate
		{
			get { return suggestionItemDataTemplate; }
			set
			{
				suggestionItemDataTemplate = value;
				OnPropertyChanged(nameof(SuggestionItemDataTemplate));
			}
		}

		public ObservableCollection<IAutoCompleteSearchObject> Suggestions
		{
			get { return (ObservableCollection<IAutoCompleteSearchObject>)GetValue(SuggestionsProperty); }
			set
			{
				SetValue(SuggestionsProperty, value);

				// The current Text is filtered against the new collection, so what the user typed
				// stays in the entry.
				this.FilterItems(this.Text);

				// The handler is attached once per collection, so any later Add or Remove on the
				// collection re-runs the filter with the current Text. Without a collection no
				// suggestion is left.
				if (this.Suggestions != null)
				{
					this.Suggestions.CollectionChanged -= SuggestionsCollectionChanged;
					this.Suggestions.CollectionChanged += SuggestionsCollectionChanged;
				}
				else
				{
					this.FilteredSuggestions.Clear();
				}
			}
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Exposes the inner Entry; PlaceHolderChanged writes the placeholder through it.
		/// </summary>
		public Entry TextEntry
		{
			get { return this.entText; }
		}

		public bool UpdateTextUponSelection
		{
			get { return (bool)GetValue(UpdateTextUponSelectionProperty); }
			set { SetValue(UpdateTextUponSelectionProperty, value); }
		}

		/// <summary>
		/// Only the list's selection is cleared; SelectedItem keeps its current value.
		/// </summary>
		public void ClearSelectedItem()
		{
			this.lstSuggestions.SelectedItem = null;
		}

		/// <summary>
		/// Returns the object's StringToSearchBy text; a null argument throws, and if the handler
		/// swallows that, null is returned.
		/// </summary>
		public static string GetSearchString(IAutoCompleteSearchObject value)
		{
			try
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				return value.StringToSearchBy();
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return null;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Matching ignores case and all whitespace on both sides: "new yo" becomes "NEWYO", which
		/// is contained in "New York" cleaned to "NEWYORK". Items whose cleaned text starts with
		/// the query come first; LINQ ordering is stable, so within each group the collection order
		/// is kept.
		/// </summary>
		public void FilterItems(string filterText)
		{
			try
			{
				// Whitespace-only text still counts as non-empty and enables the button.
				this.btnSearch.IsEnabled = !string.IsNullOrEmpty(filterText);
				// A null filter is treated as empty, and an empty cleaned string is contained in
				// every string, so empty text lets every suggestion through.
				string cleanedNewValue = Regex.Replace(
					(filterText ?? string.Empty).ToUpperInvariant(), /* Pattern: */ @"\s+", /* Substitution */ string.Empty);

				// With no Suggestions, FilteredSuggestions and the list's visibility are left as
				// they were; the Suggestions setter does the clearing in that case.
				if (this.Suggestions != null)
				{
					var filteredItems =
						from x in this.Suggestions
						where Regex.Replace(GetSearchString(x).ToUpperInvariant(), @"\s+", string.Empty).Contains(cleanedNewValue)
						orderby Regex.Replace(GetSearchString(x).ToUpperInvariant(), @"\s+", string.Empty).StartsWith(cleanedNewValue) descending
						select x;

					// Refilled in place, so the instance exposed by FilteredSuggestions never
					// changes.
					this.FilteredSuggestions.Clear();

					foreach (var item in filteredItems)
					{
						this.FilteredSuggestions.Add(item);
					}

					this.DisplayListbox(false);

					// The list ends up shown only when at least one item matched, and hidden
					// otherwise.
					if (this.FilteredSuggestions.Count > 0)
					{
						this.SelectedCommand?.Execute(null);

						this.DisplayListbox(true);
						this.DisplayListbox(false);
						this.DisplayListbox(true);
					}
					else
					{
						this.DisplayListbox(false);
					}
				}
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// The current Text is passed as the parameter to both CanExecute and Execute.
		/// </summary>
		protected void ButtonClicked(object sender, EventArgs args)
		{
			try
			{
				if (this.SearchCommand != null && this.SearchCommand.CanExecute(this.Text))
				{
					this.SearchCommand.Execute(this.Text);
				}
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Pushes the entry's new text into the Text property, whose callback then runs
		/// FilterItems.
		/// </summary>
		protected void EntryTextChanged(object sender, TextChangedEventArgs args)
		{
			try
			{
				if (args == null)
				{
					throw new ArgumentNullException("args");
				}

				this.Text = args.NewTextValue;
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Subscribed by the Suggestions setter; each Add, Remove or Reset filters again against
		/// the current Text.
		/// </summary>
		private void SuggestionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.FilterItems(this.Text);
		}

		/// <summary>
		/// Returns early on an empty or multi-item selection, including the one raised when this
		/// method resets the list's selection at the end.
		/// </summary>
		private void SuggestionCollectionSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			try
			{
				if (args == null)
				{
					throw new ArgumentNullException("args");
				}

				if (args.CurrentSelection == null || args.CurrentSelection.Count != 1)
				{
					return;
				}

				if (args.CurrentSelection[0] is IAutoCompleteSearchObject castedObject)
				{
					// Setting SelectedItem runs SelectedItemChanged, which may already write the
					// entry text before the block below writes it again.
					this.SelectedItem = castedObject;
				}
				else
				{
					this.SelectedItem = null;
				}

				if (this.UpdateTextUponSelection)
				{
					// First, update the entry's text with the selected suggestion.
					this.entText.Text = GetSearchString(args.CurrentSelection[0] as IAutoCompleteSearchObject);

					// Clear the suggestions list.
					this.FilteredSuggestions.Clear();
					// Emptied after the text is written, so the picked suggestion is not left
					// showing under the entry.
					this.DisplayListbox(false);

					// Execute the callback if available.
					this.SelectedCommand?.Execute(args);

					// And let's execute the SearchCommand if the property to execute on selection is true
					if (this.ExecuteOnSuggestionClick && this.SearchCommand != null && this.SearchCommand.CanExecute(this.Text))
					{
						// SearchCommand receives the selection event args here, while CanExecute
						// was asked with Text.
						this.SearchCommand.Execute(args);
					}

					// Clear the selected item so we can properly fire the OnSelectionChanged event, when another selection is made.
					this.lstSuggestions.SelectedItem = null;
				}
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Copies the new placeholder into the inner entry; a non-AutoCompleteView sender is
		/// ignored.
		/// </summary>
		private static void PlaceHolderChanged(BindableObject obj, object oldValue, object newValue)
		{
			try
			{
				var view = obj as AutoCompleteView;

				if (view != null)
				{
					view.TextEntry.Placeholder = (string)newValue;
				}
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		private static void ShowSearchChanged(BindableObject obj, object oldValue, object newValue)
		{
			try
			{
				var view = obj as AutoCompleteView;

				if (view != null)
				{
					view.btnSearch.IsVisible = (bool)newValue;
				}
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// The old collection is unhooked here, and the setter below hooks the new one, so only the
		/// current collection triggers filtering.
		/// </summary>
		private static void SuggestionsChanged(BindableObject obj, object oldValue, object newValue)
		{
			try
			{
				var view = obj as AutoCompleteView;

				if (view != null)
				{
					// The replaced collection no longer filters this view.
					if (oldValue is ObservableCollection<IAutoCompleteSearchObject> oldSuggestions)
					{
						oldSuggestions.CollectionChanged -= view.SuggestionsCollectionChanged;
					}

					// This handles the case when the Suggestions value is initally set to null, then when the VM loads
					// this happens here, so we also have to attach the CollectionChanged event.
					view.Suggestions = (ObservableCollection<IAutoCompleteSearchObject>)newValue;
				}
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}
		/// <summary>
		/// Assigns the new value back to UpdateTextUponSelection, which
		/// SuggestionCollectionSelectionChanged and SelectedItemChanged read.
		/// </summary>
		private static void UpdateTextUponSelectionChanged(BindableObject obj, object oldValue, object newValue)
		{
			try
			{
				var view = obj as AutoCompleteView;

				if (view != null)
				{
					view.UpdateTextUponSelection = (bool)newValue;
				}
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Only a non-null item updates the entry; setting SelectedItem to null leaves the text as
		/// it is.
		/// </summary>
		private static void SelectedItemChanged(BindableObject obj, object oldValue, object newValue)
		{
			try
			{
				var view = obj as AutoCompleteView;

				if (view != null && view.UpdateTextUponSelection)
				{
					if (newValue is IAutoCompleteSearchObject castedNewValue)
					{
						view.entText.Text = GetSearchString(castedNewValue);
					}
				}

			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Runs FilterItems on every Text change, whether the change comes from the entry, a
		/// binding or code.
		/// </summary>
		private static void TextChanged(BindableObject obj, object oldValue, object newValue)
		{
			try
			{
				var view = obj as AutoCompleteView;

				if (view != null)
				{
					view.FilterItems((string)newValue);
				}
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Only sets the list's IsVisible; FilteredSuggestions is never touched here.
		/// </summary>
		private void DisplayListbox(bool show)
		{
			try
			{
				this.lstSuggestions.IsVisible = show;
			}
			catch (Exception ex)
			{
				if (ApplicationHelpers.HandleException(ex, true, ""))
				{
					return;
				}
				else
				{
					throw;
				}
			}
		}
	}
}
