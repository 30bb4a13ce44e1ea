namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// The item of the example call RestImaapService.ExampleCall.
    /// </summary>
    public class ImaapDummyModel
    {
    }
}
