/*
 * Routed event handlers that open pages of the product website. Each handler builds a path, and
 * GoToWebsite appends it to a fixed site base and opens it through Explorer.exe. Educational
 * licenses are sent to different help and support pages.
 */
using System.Diagnostics;
using System.Windows;
using IXRARIX.Core.Licensing;

namespace IXRARIX.UI.Utilities;

public static class WebUtilities
{
    public static void OnIXRARIXWeb(object sender, RoutedEventArgs e)
    {
        // An empty path opens the site's home page.
        GoToWebsite(string.Empty, e);
    }

    public static void OnFAQ(object sender, RoutedEventArgs e)
    {
        GoToWebsite("/faq", e);
    }

    public static void OnHelp(object sender, RoutedEventArgs e, string productAbbrv)
    {
        string welcome = LicenseeInformation.License == LicenseType.Educational ? "educational" : "Welcome";
        // With abbreviation "ab" and major version 5, the path is "/ab/5/index.html#Welcome.html",
        // or "#educational.html" under an educational license.
        GoToWebsite($"/{AbbrvAndVersion(productAbbrv)}#{welcome}.html", e);
    }

    public static void OnViewTraining(object sender, RoutedEventArgs e, string productAbbrv)
    {
        GoToWebsite($"/{AbbrvAndVersion(productAbbrv)}#TrainingVideos.html", e);
    }

    public static void OnTechnicalSupport(object sender, RoutedEventArgs e)
    {
        string eduSupport = "/edu/help.html";
        string support = "/index.html#support";
        GoToWebsite(LicenseeInformation.License == LicenseType.Educational ? eduSupport : support, e);
    }

    private static string AbbrvAndVersion(string productAbbrv) { return $"{productAbbrv}/{Product.Information.Major}/index.html"; }

    /// <summary>
    /// Marking the event handled stops it from bubbling to parent elements, so one click opens the
    /// page once.
    /// </summary>
    private static void GoToWebsite(string location, RoutedEventArgs e)
    {
        new Process()
        {
            StartInfo = { FileName = "Explorer.exe", Arguments = "https://www.productsite.example" + location }
        }.Start();
        e.Handled = true;
    }
}
