/*
 * Declares a delegate type for parameterless methods that return a string.
 */
namespace ELVITRO.Software.IMAAPMobile.Services.Models.Crash
{
    public delegate string ReturnStringFunc();
}
