/*
 * Shows a page whose title and only label both take the InfoPageTitle resource text. An exception
 * while setting them is reported to Insights as a warning tagged with class and method, which
 * leaves the page partly built.
 */
using System;
using System.Collections.Generic;
using Xamarin;
using Xamarin.Forms;
using CyvaLix.Resources;

namespace CyvaLix.Pages.AboutPages
{
    public class InfoPage : ContentPage
    {
        #region Constructor

        public InfoPage()
        {
            try
            {
                Title = AppResources.InfoPageTitle;
                Content = new Label { Text = AppResources.InfoPageTitle };
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "Class", "InfoPage" },
                    { "Method", "InfoPage" }
                };

                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }
            
        #endregion
    }
}
