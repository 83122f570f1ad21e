namespace Ralsanix.PluginLoader
{
    /// <summary>
    /// Has no members, so any class can implement it.
    /// </summary>
    public interface IButtonFeature
    {
    }
}
