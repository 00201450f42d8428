// Stand-in for Prism's ViewModelLocator (Prism.Wpf is not served by the package registry): a view
// X.Views.Name gets X.ViewModels.NameViewModel from the container as its DataContext.
using System.Windows;
using System.Windows.Markup;
using Prism.Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject d) => (bool)d.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject d, bool value) => d.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var view = d.GetType();
                // Unlike Prism's default convention, a name ending in View still gets "ViewModel"
                // rather than "Model" appended, and a missing type throws instead of leaving
                // DataContext unset.
                var viewModel = view.Assembly.GetType(view.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel", true);
                ((FrameworkElement)d).DataContext = ((PrismApplication)Application.Current).Container.Resolve(viewModel);
            }
        }
    }
}
