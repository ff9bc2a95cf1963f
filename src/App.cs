/*
 * Builds the application's resources by loading the colour and style dictionaries and merging
 * them, colours first, into App.Resources.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;





namespace MimeTor
{
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("App.xaml")]
    public class App : global::Microsoft.Maui.Controls.Application
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
          private
            void InitializeComponent()
        {
            global::Microsoft.Maui.Controls.ResourceDictionary __resourceDictionary;
            global::Microsoft.Maui.Controls.ResourceDictionary __resourceDictionary1;
            global::Microsoft.Maui.Controls.ResourceDictionary __resourceDictionary2;
            var __App = this;
            var nameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(__App) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
            global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(__App, nameScope);
            __App.Resources = __resourceDictionary2 = new global::Microsoft.Maui.Controls.ResourceDictionary();
            __resourceDictionary = new global::Microsoft.Maui.Controls.ResourceDictionary();
            __resourceDictionary.SetAndLoadSource(new global::System.Uri("Resources/Styles/Colors.xaml;assembly=MimeTor", global::System.UriKind.Relative), "Resources/Styles/Colors.xaml", typeof(global::MimeTor.App).Assembly, new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(9, 37));
            __resourceDictionary.Source = new global::System.Uri("Resources/Styles/Colors.xaml;assembly=MimeTor", global::System.UriKind.Relative);
            __resourceDictionary2.MergedDictionaries.Add(__resourceDictionary);
            __resourceDictionary1 = new global::Microsoft.Maui.Controls.ResourceDictionary();
            __resourceDictionary1.SetAndLoadSource(new global::System.Uri("Resources/Styles/Styles.xaml;assembly=MimeTor", global::System.UriKind.Relative), "Resources/Styles/Styles.xaml", typeof(global::MimeTor.App).Assembly, new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(10, 37));
            __resourceDictionary1.Source = new global::System.Uri("Resources/Styles/Styles.xaml;assembly=MimeTor", global::System.UriKind.Relative);
            __resourceDictionary2.MergedDictionaries.Add(__resourceDictionary1);
            __App.Resources = __resourceDictionary2;
        }
    }
}
