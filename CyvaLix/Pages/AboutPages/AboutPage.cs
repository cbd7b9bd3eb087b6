/*
 * Shows a page with a localized title and one label of placeholder text. If setting either one
 * throws, the exception is reported to Insights as a warning tagged with class and method names,
 * and the page keeps whatever was set before the failure.
 */
using System;
using System.Collections.Generic;
using Xamarin;
using Xamarin.Forms;
using CyvaLix.Resources;

namespace CyvaLix.Pages.AboutPages
{
    public class AboutPage : ContentPage
    {
        #region Constructor

        public AboutPage()
        {
            try
            {
                Title = AppResources.AboutPageTitle;
                Content = new Label { Text = AppResources.AboutPageContentPlaceholder };
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "Class", "AboutPage" },
                    { "Method", "AboutPage" }
                };

                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        #endregion
    }
}
