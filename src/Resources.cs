namespace MimeTor;

[System.CodeDom.Compiler.GeneratedCode("Xamarin.Android.Build.Tasks", "13.1.99.94")]
public partial class Resource
{
    static Resource()
    {
        Android.Runtime.ResourceIdManager.UpdateIdValues();
    }
}
