// Stands in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity and the renderer base
// classes. LoadApplication gives the application's pages to the host (StandIn.Host), which creates
// the renderer named by [assembly: ExportRenderer] for each element and keeps its native view.
using System;
using System.ComponentModel;

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Content;
    using global::Android.OS;
    using Xamarin.Forms.Platform.Android.StandIn;

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private bool _started;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            _application = application;
            Application.SetCurrentApplication(application);
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Host.ShowPage(application.MainPage);
                }
            };
            Host.ShowPage(application.MainPage);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
            else
            {
                _application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage == null || !_application.MainPage.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        // The view that shows the element (a ViewRenderer's Control).
        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer() : this(Forms.Context)
        {
        }

        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => NativeView;

        internal virtual global::Android.Views.View NativeView => this;

        public void SetElement(TElement element)
        {
            TElement oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= HandlePropertyChanged;
            }

            Element = element;
            if (element != null)
            {
                element.PropertyChanged += HandlePropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            LayoutNativeView();
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                LayoutNativeView();
            }
            OnElementPropertyChanged(sender, e);
        }

        // The native view takes the element's laid-out size in pixels (100x100 units until the
        // element is laid out).
        private void LayoutNativeView()
        {
            var view = NativeView;
            if (view == null || Element == null)
            {
                return;
            }

            double scale = Device.Info.ScalingFactor;
            int width = (int)((Element.Width > 0 ? Element.Width : 100) * scale);
            int height = (int)((Element.Height > 0 ? Element.Height : 100) * scale);
            view.Measure(MeasureSpec.MakeMeasureSpec(width, global::Android.Views.MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, global::Android.Views.MeasureSpecMode.Exactly));
            view.Layout(0, 0, width, height);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer()
        {
        }

        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override global::Android.Views.View NativeView => Control;

        protected void SetNativeControl(TNativeView control)
        {
            // Only stores the control, unlike Xamarin.Forms, which also adds it to the renderer as
            // a child view; a control set in OnElementChanged is sized by the LayoutNativeView
            // call that follows it in SetElement.
            Control = control;
        }
    }
}
