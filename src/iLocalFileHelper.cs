namespace MimeTor
{
    public interface iLocalFileHelper
    {
        string GetLocalFilePath(string fileName);
    }
}
