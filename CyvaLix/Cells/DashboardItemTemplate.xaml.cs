/*
 * Renders one dashboard entry bound to an Item, tints its image and turns taps into a selection
 * message. When the binding context changes, OnBindingContextChanged rebuilds the image's
 * transformation list, so a reused view does not keep an earlier item's tint. OnWidgetTapped
 * blocks overlapping taps with _processingTap, runs the AnimateItem fade pulse and then publishes
 * the item under "ItemSelected" through MessagingCenter. Each method reports its own exceptions to
 * Insights as warnings instead of letting them escape.
 */
using CyvaLix.DataObjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using System.Collections.Generic;
using Xamarin;
using System.Threading.Tasks;
using System;
using FFImageLoading.Transformations;

namespace CyvaLix.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardItemTemplate : ContentView
	{
		/// <summary>
		/// Set while a tap is being handled, and OnWidgetTapped ignores further taps until it is
		/// cleared.
		/// </summary>
		public bool _processingTap = false;
		/// <summary>
		/// Total pulse length in milliseconds, split evenly between fading out and fading back, so
		/// 250 gives two 125 ms fades.
		/// </summary>
		public uint animationDuration = 250;

		public DashboardItemTemplate ()
        {
            try
            {
                InitializeComponent();
						}
            catch (Exception ex)
            {
                Dictionary<string, string> excInfo = new Dictionary<string, string>
                {
                    { "Class", "DashboardItemTemplate" },
                    { "Method", "DashboardItemTemplate" },
                };
                Insights.Report(ex, excInfo, Xamarin.Insights.Severity.Warning);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                Item currentItem = BindingContext as Item;

                if (currentItem != null)
                {
                    // Every branch clears the transformations first, so switching from a tinted
                    // item to an untinted one removes the old tint.
                    if (currentItem.TintIcon)
                    {
                        if (!String.IsNullOrWhiteSpace(currentItem?.IconTintColor))
                        {
                            _image.Transformations.Clear();
                            var tintColor = Color.FromHex(currentItem.IconTintColor);
                            // Color channels are doubles from 0 to 1, so they are scaled to 0-255
                            // and truncated, which turns "#FF0000" into 255, 0, 0 with full alpha.
                            var tintTransformation = new TintTransformation((int)(tintColor.R * 255), (int)(tintColor.G * 255), (int)(tintColor.B * 255), 255);
                            tintTransformation.EnableSolidColor = true;
                            _image.Transformations.Add(tintTransformation);
                        }
                        else
                        {
                            _image.Transformations.Clear();
                        }
                    }
                    else
                    {
                        _image.Transformations.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> excInfo = new Dictionary<string, string>
                {
                    { "Class", "DashboardItemTemplate" },
                    { "Method", "OnBindingContextChanged" },
                };
                Insights.Report(ex, excInfo, Xamarin.Insights.Severity.Warning);
            }
        }

		public async void OnWidgetTapped(object sender, EventArgs e)
        {
            try
            {
				if (_processingTap)
					return;
				
				_processingTap = true;
				// The inner catch releases the tap guard before rethrowing, so a failure here
				// leaves the widget tappable while the outer catch still reports it. AnimateItem
				// reports its own errors, so this catch only sees exceptions from the lines after
				// that call.
				try
				{
					await AnimateItem(this, animationDuration);
					Item item = BindingContext as Item;
                    if (item != null)
                    {
						// The guard is released just before publishing. The item itself is the
						// message sender, and subscribers to "ItemSelected" receive it.
						_processingTap = false;
						MessagingCenter.Send(item, "ItemSelected");
					}
				}
				catch (Exception)
				{
					_processingTap = false;
					throw;
				}
			}
            catch (Exception ex)
            {
                Dictionary<string, string> excInfo = new Dictionary<string, string>
                {
                    { "Class", "DashboardItemTemplate" },
                    { "Method", "OnWidgetTapped" },
                };
                Insights.Report(ex, excInfo, Xamarin.Insights.Severity.Warning);
            }
        }

		private async Task AnimateItem(View uiElement, uint duration)
		{
            try
            {
                // Restoring the captured opacity instead of 1 keeps items that were already partly
                // transparent at their own level.
                double originalOpacity = uiElement.Opacity;
				await uiElement.FadeTo(0.5, duration / 2, Easing.CubicIn);
				await uiElement.FadeTo(originalOpacity, duration / 2, Easing.CubicIn);
			}
            catch (Exception ex)
            {
                Dictionary<string, string> excInfo = new Dictionary<string, string>
                {
                    { "Class", "DashboardItemTemplate" },
                    { "Method", "AnimateItem" },
                };
                Insights.Report(ex, excInfo, Xamarin.Insights.Severity.Warning);
            }
        }
	}
}
