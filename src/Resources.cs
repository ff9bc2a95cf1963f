namespace MimeTor;

public partial class Resource
{
    static Resource()
    {
        Android.Runtime.ResourceIdManager.UpdateIdValues();
    }
}
