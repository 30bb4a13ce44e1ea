/*
 * Popup that draws a vehicle body image on a SkiaSharp canvas and lets the user mark damaged areas
 * by touching polygons laid over it. The image is loaded from an embedded resource on a background
 * task, and only a successful load keeps the caller's part list and requests a repaint. Each paint
 * scales the image to fit the canvas, builds the area polygons once with that scale, applies the
 * incoming selection on the first paint and fills every selected polygon. Tapping the layout
 * closes the popup, rewrites the caller's list with the selected area keys and broadcasts it
 * through MessagingCenter.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Serilog;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Services.Models.Crash;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    /// <summary>
    /// Class contains the structures for the grid and the white background overlay
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleDamageCIControl : PopupPage
    {
        /// <summary>
        /// Area keys mapped to flattened x,y pairs in the source bitmap's pixel coordinates; each
        /// string becomes one polygon after scaling, and the keys are what the caller gets back as
        /// selected parts.
        /// </summary>
        private static Dictionary<string, string> selectVehicleMapping = new Dictionary<string,
                     string>
                            {
                                {
                                    "frontLeft", "218,25,218,117,284,117,285,24"
                                },
                                {
                                    "frontCentre", "428,26,536,25,535,117,427,117"
                                },
                                {
                                    "frontRight", "681,25,746,25,746,118,681,119"
                                },
                                {
                                    "leftOfVehicle", "38,161,201,162,198,222,210,232,220,252,222,270,215,292,202,311,201,"
                                                     + "563,222,584,224,610,212,631,198,643,198,735,39,733"
                                },
                                {
                                    "roof", "242,166,473,166,473,733,240,732"
                                },
                                {
                                    "underside", "488,169,716,170,716,734,487,733"
                                },
                                {
                                    "rightOfVehicle", "756,164,914,163,918,731,758,730,758,646,739,630,732,599,745,568,7"
                                                      + "58,557,759,310,743,298,731,272,739,242,757,227"
                                },
                                {
                                    "rearLeft", "217,781,284,780,284,876,219,876"
                                },
                                {
                                    "rearCentre", "428,779,538,780,537,876,426,876"
                                },
                                {
                                    "rearRight", "681,781,747,781,747,874,679,874"
                                },
                                {
                                    "noImpact", "0,0"
                                }
                            };

        private SKBitmap skBitmap;

        /// <summary>
        /// Ratio of drawn size to source bitmap size, set in ResizeBitmapImage and applied to the
        /// polygon coordinates.
        /// </summary>
        private Vector2 scale;

        private List<string> selectedParts;

        /// <summary>
        /// Path and selection state per area key, created on the first paint and null until then.
        /// </summary>
        private Dictionary<string, AreaMap> vehiclePolygonProp;

        /// <summary>
        /// Makes the incoming selection apply only on the first paint, so later repaints keep the
        /// user's changes.
        /// </summary>
        private bool initialised;

        private string subscriberName;

        /// <summary>
        /// Set by the background load; while false, touches are ignored and paints only clear the
        /// canvas.
        /// </summary>
        private bool isVehicleConfigured = false;

        /// <summary>
        /// When false, a touch selects only the touched area; when true, each touch toggles one
        /// area.
        /// </summary>
        public bool IsMultiselect { get; set; } = true;

        private SKPaint strokePaint = new SKPaint
        {
            Color = SKColor.FromHsl(1, 1, 0.53f),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2f
        };

        /// <summary>
        /// Alpha 128 of 255 makes the fill half transparent, so the body image stays visible under
        /// a selection.
        /// </summary>
        private SKPaint fillPaint = new SKPaint
        {
            Color = SKColor.FromHsl(12, 95, 59, 128),
            Style = SKPaintStyle.Fill
        };

        public VehicleDamageCIControl(List<string> selectedParts, string subscriberName)
        {
            InitializeComponent();

            this.subscriberName = subscriberName;
            // Decoding runs off the UI thread; the repaint it triggers is marshalled back through
            // the UI thread service.
            Task.Run(() =>
           {
               isVehicleConfigured = ChooseVehicleImage();
               if (isVehicleConfigured)
               {
                   // The list is stored only when the image loads, so a failed load leaves
                   // selectedParts null and OnLayoutTapped then sends no message.
                   this.selectedParts = selectedParts;
                   App.UIThreadService.RunAnonymousMethod(() =>
                   {
                       skCanvas.InvalidateSurface();
                   });
               }
               else
               {
                   notConfgInfoLbl.IsVisible = true;
               }
           });
        }

        /// <summary>
        /// method to get the vehicle body image
        /// </summary>
        /// <returns></returns>
        private bool ChooseVehicleImage()
        {
            try
            {
                string resourceID = "ELVITRO.Software.IMAAPMobile.Resources.Images.default_vehicle_body_part.png";
                // Reads the image embedded in this type's assembly; any exception during load or
                // decode is logged and reported as false.
                using (System.IO.Stream stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream
                    (resourceID))
                {
                    skBitmap = SKBitmap.Decode(stream);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error("vehicle type not found\n Error Message : " + ex.Message);
                return false;
            }
            return true;
        }

        private void OnCanvasTouched(object sender, SKTouchEventArgs e)
        {
            if (isVehicleConfigured && e.ActionType == SKTouchAction.Pressed)
            {
                // Hit test in canvas coordinates against the scaled paths; where areas overlap,
                // the first match in dictionary order wins.
                if (vehiclePolygonProp.Any(x => x.Value.Path.Contains(e.Location.X, e.Location.Y)))
                {
                    AreaMap selectedArea = vehiclePolygonProp.FirstOrDefault(x => x.Value.Path.Contains(e.Location.X, e.Location.Y)).Value;
                    if (selectedArea != null)
                    {
                        // Single-select clears every area before marking the touched one, so
                        // touching an already selected area keeps it selected.
                        if (!this.IsMultiselect)
                        {
                            foreach (AreaMap area in vehiclePolygonProp.Values)
                            {
                                area.IsSelected = false;
                            }
                            selectedArea.IsSelected = true;
                        }
                        else
                        {

                            selectedArea.IsSelected = !selectedArea.IsSelected;
                        }
                        skCanvas.InvalidateSurface();
                    }
                }
            }
        }

        private void SKCanvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();
                if (isVehicleConfigured)
                {
                    var info = e.Info;
                    // ResizeBitmapImage must run before MapSelectedVehicleParts, because it
                    // creates the polygon dictionary that the mapping indexes.
                    ResizeBitmapImage(canvas, info);
                    if (!initialised)
                    {
                        MapSelectedVehicleParts(canvas);
                        initialised = true;
                    }
                    DrawPolygon(canvas);
                }
            }
            catch (Exception ex)
            {
                // Any paint error is logged and swallowed, leaving the canvas cleared or partly
                // drawn.
                Log.Logger.Error("Error at canvas element. Message : " + ex.Message);
            }
        }

        private void ResizeBitmapImage(SKCanvas canvas, SKImageInfo info)
        {
            SKBitmap newResizedImage;
            // Fits the bitmap to the canvas's shorter side while keeping its aspect ratio; a
            // 1000×900 bitmap on a 500×800 canvas becomes 500×450 with a scale of 0.5 on both
            // axes, and integer division truncates the derived side.
            if (info.Width < info.Height)
            {
                newResizedImage = new SKBitmap(info.Width, info.Width *
                      skBitmap.Height / skBitmap.Width, false);
                scale.X = info.Width / (float)skBitmap.Width;
                scale.Y = newResizedImage.Height / (float)skBitmap.Height;
            }
            else
            {
                newResizedImage = new SKBitmap(info.Height * skBitmap.Width /
                      skBitmap.Height, info.Height, false);
                scale.X = newResizedImage.Width / (float)skBitmap.Width;
                scale.Y = info.Height / (float)skBitmap.Height;
            }

            // Polygons are built only once, so their coordinates use the scale from the first
            // paint.
            if (vehiclePolygonProp == null)
            {
                vehiclePolygonProp = new Dictionary<string, AreaMap>();
                foreach (KeyValuePair<string, string> valuePair in selectVehicleMapping)
                {
                    var temppath = new SKPath();
                    temppath.AddPoly(ParsePointFromString(valuePair.Value));
                    vehiclePolygonProp.Add(valuePair.Key, new AreaMap(temppath, false));
                }
            }

            skBitmap.ScalePixels(newResizedImage, SKFilterQuality.High);
            canvas.DrawBitmap(newResizedImage, new SKPoint(0, 0));
            // The scaled copy lives for one paint only; skBitmap is kept for the next paint.
            newResizedImage.Dispose();
        }

        private void DrawPolygon(SKCanvas canvas)
        {
            foreach (KeyValuePair<string, AreaMap> valuePair in vehiclePolygonProp)
            {
                if (valuePair.Value.IsSelected)
                {
                    // Fill first, then stroke, so the outline sits on top of the half-transparent
                    // fill.
                    canvas.DrawPath(valuePair.Value.Path, this.fillPaint);
                    canvas.DrawPath(valuePair.Value.Path, this.strokePaint);
                }
            }
        }

        private void MapSelectedVehicleParts(SKCanvas canvas)
        {
            foreach (string part in selectedParts)
            {
                // Each name in selectedParts must be a key of the mapping, because the dictionary
                // indexer throws for any other name and the paint handler then catches and logs
                // it.
                if (this.vehiclePolygonProp[part] != null)
                {
                    this.vehiclePolygonProp[part].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Description: This method parses a comma separated list of coordinates
        /// and scales each point to the current canvas size.
        /// </summary>
        /// <param name="pointStr">comma separated x,y coordinates</param>
        /// <returns></returns>
        private SKPoint[] ParsePointFromString(String pointStr)
        {
            String[] splitString = pointStr.Split(',');
            // Expects an even count of numbers; "218,25,218,117" yields two points, (218·scale.X,
            // 25·scale.Y) and (218·scale.X, 117·scale.Y).
            SKPoint[] points = new SKPoint[splitString.Length / 2];
            for (int i = 0; i < splitString.Length; i += 2)
            {
                points[i / 2] = new SKPoint(int.Parse(splitString[i]) * scale.X,
                                    int.Parse(splitString[i + 1]) * scale.Y);
            }
            return points;
        }

        /// <summary>
        ///  method that will call when layout tapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnLayoutTapped(object sender, EventArgs e)
        {
            // Closing is only queued on the main thread, so the list rebuild and message below run
            // without waiting for it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PopAsync();
            });

            if (selectedParts != null)
            {
                // Rebuilds the caller's own list in place, in dictionary order, so the caller's
                // reference reflects the new selection.
                this.selectedParts.Clear();
                foreach (var part in vehiclePolygonProp)
                {
                    if (part.Value.IsSelected)
                    {
                        this.selectedParts.Add(part.Key);
                    }
                }
                // Subscribers registered with subscriberName as the message key receive the
                // updated list.
                MessagingCenter.Send(this, subscriberName, selectedParts);
            }
        }
    }
}
