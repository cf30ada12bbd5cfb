// Stand-in for Xamarin.Forms.Platform.Android (the Android platform of Xamarin.Forms): the activity
// that shows a Xamarin.Forms application on the stand-in screen. The page on top (main page,
// pushed or modal) and each popup is enabled, gets Appearing/Disappearing as it comes and goes,
// gets the exported renderers of its elements, and is printed.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private static readonly ConditionalWeakTable<Element, IVisualElementRenderer> Renderers =
            new ConditionalWeakTable<Element, IVisualElementRenderer>();

        private readonly HashSet<NavigationPage> navigationPages = new HashSet<NavigationPage>();
        private Application application;
        private Page shown;

        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            this.application = application;
            application.ModalPushed += (sender, e) => ShowTop();
            application.ModalPopped += (sender, e) => ShowTop();
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowTop();
            };
            PopupNavigation.Instance.Pushed += (sender, popup) =>
            {
                CreateRenderers(popup);
                Screen.Print(popup, "[popup] ");
            };
            PopupNavigation.Instance.Popped += (sender, popup) =>
                global::Android.StandIn.Phone.Print("[popup closed] " + popup.GetType().FullName);
            Screen.AnswerDialogs();
        }

        protected override void OnStart()
        {
            base.OnStart();
            application?.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ShowTop();
        }

        private void ShowTop()
        {
            var top = Screen.TopPage();
            if (top == shown)
                return;
            shown?.SendDisappearing();
            shown = top;
            if (top == null)
                return;
            var pages = new List<Page>();
            for (Element e = top; e is Page page; e = e.Parent)
                pages.Insert(0, page);
            foreach (var page in pages)
            {
                page.IsPlatformEnabled = true;
                if (page is NavigationPage navigationPage && navigationPages.Add(navigationPage))
                {
                    navigationPage.Pushed += (sender, e) => ShowTop();
                    navigationPage.Popped += (sender, e) => ShowTop();
                    navigationPage.PoppedToRoot += (sender, e) => ShowTop();
                }
            }
            CreateRenderers(top);
            foreach (var page in pages)
                page.SendAppearing();
            Screen.Print(top, "[page] ");
        }

        /// <summary>Gives each element of the page that has an exported renderer its renderer, once.</summary>
        private void CreateRenderers(Page page)
        {
            foreach (var element in page.Descendants())
            {
                // Elements without an exported renderer get none in this stub, unlike
                // Xamarin.Forms, which falls back to its built-in renderers; the Renderers table
                // keeps an element from getting a second renderer when its page is shown again.
                var rendererType = Registrar.Registered.GetHandlerType(element.GetType());
                if (rendererType == null || Renderers.TryGetValue(element, out _))
                    continue;
                var renderer = (IVisualElementRenderer)System.Activator.CreateInstance(rendererType, this);
                Renderers.Add(element, renderer);
                renderer.SetElement((VisualElement)element);
            }
        }
    }
}
