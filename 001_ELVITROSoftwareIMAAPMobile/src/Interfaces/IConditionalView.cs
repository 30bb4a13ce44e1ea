namespace ELVITRO.Software.IMAAPMobile.Interfaces
{
    /// <summary>
    /// A view that ConditionalStackLayout shows only when Show is true.
    /// </summary>
    public interface IConditionalView
    {
        bool Show { get; }
    }
}
