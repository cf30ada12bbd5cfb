/*
 * Maps view-model types to view types in one static dictionary that every call shares, and builds
 * views and view models by reflection through Activator.CreateInstance, so each registered type
 * needs a public parameterless constructor. RegisterPage or RegisterContentView must run for a
 * view-model type before any create call that uses it. Creating a page binds the view model as
 * BindingContext and gives it a ViewModelNavigation around that new page. A content view instead
 * shares a navigation object supplied by its caller. ViewModelNavigation forwards to Xamarin.Forms
 * and Rg popup navigation, and passes exceptions to ApplicationHelpers.HandleException, which
 * decides whether each one is swallowed or rethrown.
 */
using System;
using LorsaLio.AppStructure;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;


namespace LorsaLio.AppStructure
{
    public static class ViewFactory
    {
        /// <summary>
        /// Keys are view-model types and values are view types. Lookups match the exact runtime
        /// type, so a derived view model is not found through its base type's registration. Several
        /// view models may map to one view.
        /// </summary>
        private static readonly Dictionary<Type, Type> TypeDictionary = new Dictionary<Type, Type>();

        public static BaseViewModel ViewModelFor(Type viewType)
        {
            if (viewType == null)
                throw new ArgumentNullException(nameof(viewType));

            // The LINQ query is deferred, so FirstOrDefault instantiates only the first entry
            // whose view matches. When several view models share this view, dictionary enumeration
            // order decides which one is used. The result is null when nothing matches, and the
            // new view model has no Navigation set.
            return (from kvp in TypeDictionary
                where kvp.Value == viewType
                select (BaseViewModel) Activator.CreateInstance(kvp.Key)).FirstOrDefault();
        }

        /// <summary>
        /// Returns a bare page with no BindingContext, and null for an unregistered type instead of
        /// throwing. The type must have been registered as a Page, because a content-view
        /// registration fails the cast.
        /// </summary>
        public static Page ViewFor(Type viewModelType)
        {
            if (viewModelType == null)
                throw new ArgumentNullException(nameof(viewModelType));

            Type pageType;
            if (TypeDictionary.ContainsKey(viewModelType))
            {
                pageType = TypeDictionary[viewModelType];
            }
            else
            {
                return null; // SafeGuard
            }

            return (Page) Activator.CreateInstance(pageType);
        }

        public static Page CreatePage(Type viewModelType)
        {
            if (viewModelType == null)
                throw new ArgumentNullException(nameof(viewModelType));

            Type pageType;
            if (TypeDictionary.ContainsKey(viewModelType))
            {
                pageType = TypeDictionary[viewModelType];
            }
            else
            {
                throw new InvalidOperationException("Unknown View for ViewModelType");
            }

            // The view is created before the view model so ViewModelNavigation can wrap it.
            // BindingContext is assigned last, so bindings first see a view model whose Navigation
            // is already set.
            var view = (Page)Activator.CreateInstance(pageType);
            var viewModel = (BaseViewModel)Activator.CreateInstance(viewModelType);

            viewModel.Navigation = new ViewModelNavigation(view);
            view.BindingContext = viewModel;

            return view;
        }

        /// <summary>
        /// A ContentView is not a Page and cannot own navigation, so the view model uses the
        /// caller's navigation object. Its push and pop calls therefore act on whatever page that
        /// object wraps.
        /// </summary>
        public static ContentView CreateContentView(Type viewModelType, ViewModelNavigation navigation)
        {
            if (viewModelType == null)
                throw new ArgumentNullException(nameof(viewModelType));

            Type pageType;
            if (TypeDictionary.ContainsKey(viewModelType))
            {
                pageType = TypeDictionary[viewModelType];
            }
            else
            {
                throw new InvalidOperationException("Unknown View for ViewModelType");
            }

            var contentView = (ContentView)Activator.CreateInstance(pageType);
            var viewModel = (BaseViewModel)Activator.CreateInstance(viewModelType);

            viewModel.Navigation = navigation;
            contentView.BindingContext = viewModel;

            return contentView;
        }

        /// <summary>
        /// Reuses the given instance and overwrites any Navigation it already had with one around
        /// the new page. The lookup uses viewModel.GetType(), so the runtime type must be
        /// registered exactly.
        /// </summary>
        public static Page CreatePage(BaseViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            Type pageType;
            if (TypeDictionary.ContainsKey(viewModel.GetType()))
            {
                pageType = TypeDictionary[viewModel.GetType()];
            }
            else
            {
                throw new InvalidOperationException("Unknown View for ViewModel object");
            }

            var view = (Page)Activator.CreateInstance(pageType);

            viewModel.Navigation = new ViewModelNavigation(view);
            view.BindingContext = viewModel;

            return view;
        }

        public static PopupPage CreatePopupPage(BaseViewModel viewModel)
        {
            // Throws InvalidCastException unless the registered view derives from PopupPage.
            // RegisterPage only requires a Page, so this is not checked at registration.
            return (PopupPage) CreatePage(viewModel);
        }

        public static ContentView CreateContentView(BaseViewModel viewModel, ViewModelNavigation navigation)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            Type pageType;
            if (TypeDictionary.ContainsKey(viewModel.GetType()))
            {
                pageType = TypeDictionary[viewModel.GetType()];
            }
            else
            {
                throw new InvalidOperationException("Unknown View for ViewModel object");
            }

            var contentView = (ContentView)Activator.CreateInstance(pageType);

            viewModel.Navigation = navigation;
            contentView.BindingContext = viewModel;

            return contentView;
        }

        public static Page CreatePage<TViewModel>() where TViewModel : BaseViewModel
        {
            return CreatePage(typeof(TViewModel));
        }

        public static PopupPage CreatePopupPage<TViewModel>() where TViewModel : BaseViewModel
        {
            // Throws InvalidCastException for the same reason as the instance overload when the
            // registered page is not a PopupPage.
            return (PopupPage)CreatePage(typeof(TViewModel));
        }

        public static ContentView CreateContentView<TViewModel>(ViewModelNavigation navigation) where TViewModel : BaseViewModel
        {
            return CreateContentView(typeof(TViewModel), navigation);
        }

        public static void RegisterPage<TView, TViewModel>()
            where TView : Page
            where TViewModel : BaseViewModel
        {
            // Indexer assignment lets a second registration of the same view-model type replace
            // the earlier view, where Add would throw. Both register methods write to the same
            // dictionary, so a content-view registration replaces a page registration for that
            // view model, and the reverse.
            TypeDictionary[typeof(TViewModel)] = typeof(TView);
        }

        public static void RegisterContentView<TView, TViewModel>()
            where TView : ContentView
            where TViewModel : BaseViewModel
        {
            TypeDictionary[typeof(TViewModel)] = typeof(TView);
        }
    }

    /// <summary>
    /// Lets a view model navigate without referencing Xamarin.Forms navigation directly. Each
    /// method catches exceptions and calls ApplicationHelpers.HandleException; a true result
    /// swallows the exception, and false rethrows it.
    /// </summary>
    public class ViewModelNavigation
    {
        /// <summary>
        /// Every operation uses this page's Navigation. For pages from CreatePage, this is the view
        /// model's own page.
        /// </summary>
        private readonly Page page;

        #region constructor

        public ViewModelNavigation(Page page)
        {
            try
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));

                this.page = page;
            }
            catch (Exception e)
            {
                // When the handler accepts the ArgumentNullException from a null page,
                // construction completes with the page field still null.
                if (ApplicationHelpers.HandleException(e))
                    return;
                else
                    throw;
            }
        }

        #endregion //constructor

        #region public functions

        public System.Threading.Tasks.Task<Page> Pop(bool animate = true)
        {
            try
            {
                // The Xamarin.Forms task is returned without awaiting it. Only exceptions thrown
                // while starting the pop reach this catch, and failures inside the task reach
                // whoever awaits it. When the handler swallows an exception, the caller receives
                // null instead of a task.
                return this.page.Navigation.PopAsync(animate);
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return null;
                else
                    throw;
            }
        }

        public System.Threading.Tasks.Task<Page> PopModal()
        {
            try
            {
                return this.page.Navigation.PopModalAsync();
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return null;
                else
                    throw;
            }
        }

        public System.Threading.Tasks.Task PopToRoot()
        {
            try
            {
                return this.page.Navigation.PopToRootAsync();
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return null;
                else
                    throw;
            }
        }

        /// <summary>
        /// Unlike the other methods, this one awaits the operation, so failures during the pop
        /// itself also reach the handler.
        /// </summary>
        public async System.Threading.Tasks.Task PopPopupAsync()
        {
            try
            {
                // The count comes from the global PopupNavigation stack, not from this page. When
                // no popup is open, the method returns at once without calling PopPopupAsync.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0) return;

                await this.page.Navigation.PopPopupAsync();
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return;
                else
                    throw;
            }
        }

        /// <summary>
        /// Pushes the new page to the navigation stack
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task Push(Page value)
        {
            try
            {
                return this.page.Navigation.PushAsync(value);
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return null;
                else
                    throw;
            }
        }

        public System.Threading.Tasks.Task PushPopupAsync(PopupPage value)
        {
            try
            {
                // PushPopupAsync is the Rg.Plugins.Popup extension on INavigation. Exceptions are
                // handled the same way as in the plain push methods.
                return this.page.Navigation.PushPopupAsync(value);
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return null;
                else
                    throw;
            }
        }


        /// <summary>
        /// Creates a new page based on the viewmodel type
        /// </summary>
        /// <typeparam name="TViewModel"></typeparam>
        /// <returns></returns>
        public System.Threading.Tasks.Task Push<TViewModel>() where TViewModel : BaseViewModel
        {
            try
            {
                // The pushed page gets its own new ViewModelNavigation, not this instance. An
                // InvalidOperationException for an unregistered view model is thrown here and goes
                // to the handler like a navigation failure.
                return this.Push(ViewFactory.CreatePage<TViewModel>());
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return null;
                else
                    throw;
            }
        }

        /// <summary>
        /// Pushes the new modal form onto the stack
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task PushModal(Page value)
        {
            try
            {
                return this.page.Navigation.PushModalAsync(value);
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return null;
                else
                    throw;
            }
        }

        /// <summary>
        /// pushes a new modal page onto the stack based on ViewModel Type
        /// </summary>
        /// <typeparam name="TViewModel"></typeparam>
        /// <returns></returns>
        public System.Threading.Tasks.Task PushModal<TViewModel>() where TViewModel : BaseViewModel
        {
            try
            {
                // Builds the page exactly as Push<TViewModel> does, then shows it through
                // PushModal. Exceptions from either step go to the handler.
                return PushModal(ViewFactory.CreatePage<TViewModel>());
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                    return null;
                else
                    throw;
            }
        }


        #endregion
    }
}
