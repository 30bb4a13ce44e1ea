/*
 * Gives read and write access to the properties of a CrashPreviewViewModel and of its CrashDetails
 * object, and builds one small card view. Each bound value has three static helpers: a getter that
 * returns a (value, resolved) pair, a setter that writes along the same path, and a source getter
 * that returns the view model itself. For paths that go through CrashDetails there is also an
 * intermediate getter that returns the CrashDetails object. Getters and setters check each link
 * for null and fall back to a default pair or a silent no-op. The source and intermediate getters
 * do no such checks. A nested provider class creates a new bordered Frame holding a fixed label on
 * each call.
 */
namespace ELVITRO.Software.IMAAPMobile {
    using System;
    
    
    /// <summary>
    /// CrashPreviewPage
    /// </summary>
    public partial class CrashPreviewPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Returns the CrashDetails object of the view model with no null check, so a null
        /// viewModel throws NullReferenceException here. The getters below instead check for null
        /// and return a default pair.
        /// </summary>
        private static object GetCrashDetailsForBinding0(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel.CrashDetails;
        }
        
        /// <summary>
        /// Walks the two-step path viewModel, then CrashDetails, then NumberOfVehicles, and reports
        /// whether the whole path resolved. For example, a view model whose CrashDetails holds
        /// NumberOfVehicles "3" gives ("3", true). The same view model with CrashDetails null gives
        /// (null, false), and a null view model also gives (null, false).
        /// </summary>
        private static (string, bool) GetNumberOfVehicles(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            // The local is typed as object because it holds the view model first and then the
            // CrashDetails instance. Each step casts it back to the type expected at that point.
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                // A null CrashDetails stops the walk here, so NumberOfVehicles is never read on a
                // missing object.
                if ((result != null)) {
                    return (((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfVehicles, true);
                }
            }
            // The default pair is (null, false). The false second element tells a caller the path
            // did not resolve, which differs from a resolved path whose value happens to be null.
            return default(global::System.ValueTuple<string, bool>);
        }
        
        /// <summary>
        /// Writes value into CrashDetails.NumberOfVehicles when both the view model and
        /// CrashDetails exist. If either is null, the value is dropped with no exception and no
        /// signal to the caller.
        /// </summary>
        private static void SetNumberOfVehicles(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, string value) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    ((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfVehicles = value;
                    return;
                }
            }
        }
        
        /// <summary>
        /// Returns the view model unchanged, as the root object of the NumberOfVehicles path. Null
        /// passes straight through.
        /// </summary>
        private static object GetSourceForNumberOfVehicles(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns the intermediate CrashDetails object on the NumberOfVehicles path. It reads
        /// viewModel.CrashDetails without a null check, so it needs a non-null view model.
        /// </summary>
        private static object GetCrashDetailsForNumberOfVehicles(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel.CrashDetails;
        }
        
        /// <summary>
        /// This path is one level deep, so only the view model is checked. With a non-null view
        /// model the pair is (CasualtyCardColor, true), even when that string is null.
        /// </summary>
        private static (string, bool) GetCasualtyCardColor(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.CasualtyCardColor, true);
            }
            return default(global::System.ValueTuple<string, bool>);
        }
        
        /// <summary>
        /// Assigns CasualtyCardColor directly on the view model. A null view model makes the call
        /// do nothing.
        /// </summary>
        private static void SetCasualtyCardColor(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, string value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.CasualtyCardColor = value;
                return;
            }
        }
        
        private static object GetSourceForCasualtyCardColor(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns the ShowCasualityInfoCommand object as stored on the view model. A null view
        /// model gives (null, false), not an empty command.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) GetShowCasualityInfoCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.ShowCasualityInfoCommand, true);
            }
            return default(global::System.ValueTuple<global::System.Windows.Input.ICommand, bool>);
        }
        
        /// <summary>
        /// Replaces the command instance on the view model. The method does not execute it or check
        /// whether it can execute.
        /// </summary>
        private static void SetShowCasualityInfoCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, global::System.Windows.Input.ICommand value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.ShowCasualityInfoCommand = value;
                return;
            }
        }
        
        private static object GetSourceForShowCasualityInfoCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// For a bool target the default pair is (false, false). The second element is the only way
        /// to tell a stored false, which gives (false, true), from a missing view model or
        /// CrashDetails.
        /// </summary>
        private static (bool, bool) GetIsValidationVisibleForCasualties(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    return (((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).IsValidationVisibleForCasualties, true);
                }
            }
            return default(global::System.ValueTuple<bool, bool>);
        }
        
        /// <summary>
        /// Writes the validation flag on CrashDetails. If either link in the path is null, the
        /// value is discarded silently.
        /// </summary>
        private static void SetIsValidationVisibleForCasualties(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, bool value) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    ((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).IsValidationVisibleForCasualties = value;
                    return;
                }
            }
        }
        
        private static object GetSourceForIsValidationVisibleForCasualties(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Intermediate getter for the validation-flag path. It dereferences viewModel directly and
        /// throws on null.
        /// </summary>
        private static object GetCrashDetailsForIsValidationVisibleForCasualties(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel.CrashDetails;
        }
        
        /// <summary>
        /// Reads CrashDetails.NumberOfCasualties through the same two null checks used on the
        /// vehicle path. For example, a NumberOfCasualties of "0" returns ("0", true).
        /// </summary>
        private static (string, bool) GetNumberOfCasualties(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    return (((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfCasualties, true);
                }
            }
            return default(global::System.ValueTuple<string, bool>);
        }
        
        /// <summary>
        /// Stores value into CrashDetails.NumberOfCasualties. The value is kept exactly as given;
        /// nothing here parses or checks it as a number.
        /// </summary>
        private static void SetNumberOfCasualties(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, string value) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    ((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfCasualties = value;
                    return;
                }
            }
        }
        
        private static object GetSourceForNumberOfCasualties(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        private static object GetCrashDetailsForNumberOfCasualties(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel.CrashDetails;
        }
        
        /// <summary>
        /// Reads the same NumberOfCasualties property as GetNumberOfCasualties, with identical null
        /// handling, so both getters always return equal pairs for the same view model.
        /// </summary>
        private static (string, bool) GetNumberOfCasualties2(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    return (((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfCasualties, true);
                }
            }
            return default(global::System.ValueTuple<string, bool>);
        }
        
        /// <summary>
        /// Writes the same NumberOfCasualties property as SetNumberOfCasualties. A write through
        /// either setter is therefore seen by both getters.
        /// </summary>
        private static void SetNumberOfCasualties2(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, string value) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    ((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfCasualties = value;
                    return;
                }
            }
        }
        
        private static object GetSourceForNumberOfCasualties2(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Intermediate getter for the second NumberOfCasualties path. Like the others, it throws
        /// when viewModel is null.
        /// </summary>
        private static object GetCrashDetailsForNumberOfCasualties2(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel.CrashDetails;
        }
        
        /// <summary>
        /// One-level read of AttachmentCardColor. Only a null view model produces the (null, false)
        /// default.
        /// </summary>
        private static (string, bool) GetAttachmentCardColor(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.AttachmentCardColor, true);
            }
            return default(global::System.ValueTuple<string, bool>);
        }
        
        /// <summary>
        /// Sets AttachmentCardColor on the view model. When viewModel is null, nothing is written.
        /// </summary>
        private static void SetAttachmentCardColor(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, string value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.AttachmentCardColor = value;
                return;
            }
        }
        
        private static object GetSourceForAttachmentCardColor(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns the ShowAttachmentInfoCommand reference paired with true whenever a view model
        /// is present.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) GetShowAttachmentInfoCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.ShowAttachmentInfoCommand, true);
            }
            return default(global::System.ValueTuple<global::System.Windows.Input.ICommand, bool>);
        }
        
        /// <summary>
        /// Swaps in a new attachment-info command object on the view model, or does nothing for a
        /// null view model.
        /// </summary>
        private static void SetShowAttachmentInfoCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, global::System.Windows.Input.ICommand value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.ShowAttachmentInfoCommand = value;
                return;
            }
        }
        
        private static object GetSourceForShowAttachmentInfoCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads CrashDetails.NumberOfAttachments. It resolves only when both the view model and
        /// CrashDetails are non-null.
        /// </summary>
        private static (string, bool) GetNumberOfAttachments(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    return (((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfAttachments, true);
                }
            }
            return default(global::System.ValueTuple<string, bool>);
        }
        
        /// <summary>
        /// Writes NumberOfAttachments on CrashDetails. Missing links in the path make it a silent
        /// no-op.
        /// </summary>
        private static void SetNumberOfAttachments(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, string value) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    ((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfAttachments = value;
                    return;
                }
            }
        }
        
        private static object GetSourceForNumberOfAttachments(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        private static object GetCrashDetailsForNumberOfAttachments(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel.CrashDetails;
        }
        
        /// <summary>
        /// Duplicate read path for NumberOfAttachments. It gives the same result as
        /// GetNumberOfAttachments for any view model.
        /// </summary>
        private static (string, bool) GetNumberOfAttachments2(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    return (((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfAttachments, true);
                }
            }
            return default(global::System.ValueTuple<string, bool>);
        }
        
        /// <summary>
        /// Second setter for NumberOfAttachments, writing the same property as
        /// SetNumberOfAttachments.
        /// </summary>
        private static void SetNumberOfAttachments2(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, string value) {
            object result = viewModel;
            if ((viewModel != null)) {
                result = ((global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel)(result)).CrashDetails;
                if ((result != null)) {
                    ((global::ELVITRO.Software.IMAAPMobile.Models.CrashDetailsViewType)(result)).NumberOfAttachments = value;
                    return;
                }
            }
        }
        
        private static object GetSourceForNumberOfAttachments2(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Intermediate getter for the second NumberOfAttachments path. It requires a non-null view
        /// model.
        /// </summary>
        private static object GetCrashDetailsForNumberOfAttachments2(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel.CrashDetails;
        }
        
        /// <summary>
        /// Reads the VehiclePanel flag. A null view model gives (false, false), while a stored
        /// false gives (false, true).
        /// </summary>
        private static (bool, bool) GetVehiclePanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.VehiclePanel, true);
            }
            return default(global::System.ValueTuple<bool, bool>);
        }
        
        /// <summary>
        /// Sets VehiclePanel directly on the view model, or does nothing for a null view model.
        /// </summary>
        private static void SetVehiclePanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, bool value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.VehiclePanel = value;
                return;
            }
        }
        
        private static object GetSourceForVehiclePanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads IsAddMoreVehicleVisible with the same one-level null check as the other view-model
        /// flags.
        /// </summary>
        private static (bool, bool) GetIsAddMoreVehicleVisible(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.IsAddMoreVehicleVisible, true);
            }
            return default(global::System.ValueTuple<bool, bool>);
        }
        
        /// <summary>
        /// Writes IsAddMoreVehicleVisible. The value passes through unchanged.
        /// </summary>
        private static void SetIsAddMoreVehicleVisible(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, bool value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.IsAddMoreVehicleVisible = value;
                return;
            }
        }
        
        private static object GetSourceForIsAddMoreVehicleVisible(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns the AddMoreVehicleCommand instance held by the view model, paired with true.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) GetAddMoreVehicleCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.AddMoreVehicleCommand, true);
            }
            return default(global::System.ValueTuple<global::System.Windows.Input.ICommand, bool>);
        }
        
        /// <summary>
        /// Replaces AddMoreVehicleCommand on the view model. Nothing is written when viewModel is
        /// null.
        /// </summary>
        private static void SetAddMoreVehicleCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, global::System.Windows.Input.ICommand value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.AddMoreVehicleCommand = value;
                return;
            }
        }
        
        private static object GetSourceForAddMoreVehicleCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns the VehiclesDetails collection reference itself, not a copy. Items added to or
        /// removed from it later are visible through the returned reference. A null view model
        /// gives (null, false).
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.VehiclesViewType>, bool) GetVehiclesDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.VehiclesDetails, true);
            }
            return default(global::System.ValueTuple<System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.VehiclesViewType>, bool>);
        }
        
        /// <summary>
        /// Assigns a whole new collection to VehiclesDetails instead of changing the items of the
        /// existing one. A null value is stored as given.
        /// </summary>
        private static void SetVehiclesDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.VehiclesViewType> value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.VehiclesDetails = value;
                return;
            }
        }
        
        private static object GetSourceForVehiclesDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads the CasualityPanel flag. Only the view model is checked for null.
        /// </summary>
        private static (bool, bool) GetCasualityPanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.CasualityPanel, true);
            }
            return default(global::System.ValueTuple<bool, bool>);
        }
        
        /// <summary>
        /// Sets CasualityPanel on a non-null view model.
        /// </summary>
        private static void SetCasualityPanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, bool value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.CasualityPanel = value;
                return;
            }
        }
        
        private static object GetSourceForCasualityPanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads IsAddMoreCasualtyVisible. The second element of the pair separates a stored false
        /// from a null view model.
        /// </summary>
        private static (bool, bool) GetIsAddMoreCasualtyVisible(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.IsAddMoreCasualtyVisible, true);
            }
            return default(global::System.ValueTuple<bool, bool>);
        }
        
        /// <summary>
        /// Writes IsAddMoreCasualtyVisible. For a null view model, the call is ignored.
        /// </summary>
        private static void SetIsAddMoreCasualtyVisible(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, bool value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.IsAddMoreCasualtyVisible = value;
                return;
            }
        }
        
        private static object GetSourceForIsAddMoreCasualtyVisible(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns AddMoreCasualtyCommand as stored on the view model, paired with true.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) GetAddMoreCasualtyCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.AddMoreCasualtyCommand, true);
            }
            return default(global::System.ValueTuple<global::System.Windows.Input.ICommand, bool>);
        }
        
        /// <summary>
        /// Replaces the casualty command reference on the view model.
        /// </summary>
        private static void SetAddMoreCasualtyCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, global::System.Windows.Input.ICommand value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.AddMoreCasualtyCommand = value;
                return;
            }
        }
        
        private static object GetSourceForAddMoreCasualtyCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns the live CasualtiesDetails collection held by the view model, the same instance
        /// the view model keeps.
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.CasualtiesViewType>, bool) GetCasualtiesDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.CasualtiesDetails, true);
            }
            return default(global::System.ValueTuple<System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.CasualtiesViewType>, bool>);
        }
        
        /// <summary>
        /// Replaces the whole CasualtiesDetails collection on the view model. A null view model
        /// makes the call a no-op.
        /// </summary>
        private static void SetCasualtiesDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.CasualtiesViewType> value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.CasualtiesDetails = value;
                return;
            }
        }
        
        private static object GetSourceForCasualtiesDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads the AttachmentPanel flag, with the usual (false, false) result for a null view
        /// model.
        /// </summary>
        private static (bool, bool) GetAttachmentPanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.AttachmentPanel, true);
            }
            return default(global::System.ValueTuple<bool, bool>);
        }
        
        /// <summary>
        /// Sets AttachmentPanel on a non-null view model.
        /// </summary>
        private static void SetAttachmentPanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, bool value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.AttachmentPanel = value;
                return;
            }
        }
        
        private static object GetSourceForAttachmentPanel(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns NavigateToAttachmentScreenCommand. The command is handed back as is and not run
        /// here.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) GetNavigateToAttachmentScreenCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.NavigateToAttachmentScreenCommand, true);
            }
            return default(global::System.ValueTuple<global::System.Windows.Input.ICommand, bool>);
        }
        
        /// <summary>
        /// Stores a new NavigateToAttachmentScreenCommand on the view model, or ignores the value
        /// when viewModel is null.
        /// </summary>
        private static void SetNavigateToAttachmentScreenCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, global::System.Windows.Input.ICommand value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.NavigateToAttachmentScreenCommand = value;
                return;
            }
        }
        
        private static object GetSourceForNavigateToAttachmentScreenCommand(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns the AttachmentDetails collection reference. The caller and the view model share
        /// one instance.
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.Attachment>, bool) GetAttachmentDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.AttachmentDetails, true);
            }
            return default(global::System.ValueTuple<System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.Attachment>, bool>);
        }
        
        /// <summary>
        /// Replaces the AttachmentDetails collection on the view model as a whole.
        /// </summary>
        private static void SetAttachmentDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, System.Collections.ObjectModel.ObservableCollection<global::ELVITRO.Software.IMAAPMobile.Models.Attachment> value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.AttachmentDetails = value;
                return;
            }
        }
        
        private static object GetSourceForAttachmentDetails(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads IsBusy from the view model. A null view model gives (false, false), which differs
        /// from a resolved (false, true).
        /// </summary>
        private static (bool, bool) GetIsBusy(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                return (result.IsBusy, true);
            }
            return default(global::System.ValueTuple<bool, bool>);
        }
        
        /// <summary>
        /// Writes IsBusy on the view model. Nothing happens for a null view model.
        /// </summary>
        private static void SetIsBusy(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel, bool value) {
            global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel result = viewModel;
            if ((viewModel != null)) {
                result.IsBusy = value;
                return;
            }
        }
        
        private static object GetSourceForIsBusy(global::ELVITRO.Software.IMAAPMobile.ViewModels.CrashPreviewViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Builds the content for one data-template instance. Each call to LoadDataTemplate creates
        /// new controls, so no two template instances share a Frame or Label.
        /// </summary>
        private sealed class __XamlGeneratedDataTemplateProvider0 {
            
            internal object[] parentValues;
            
            internal CrashPreviewPage root;
            
            /// <summary>
            /// Creates the label and the frame, gives the frame its own name scope, sets the
            /// styling, puts the label inside the frame, and returns the frame typed as object.
            /// </summary>
            internal object LoadDataTemplate() {
                global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Frame frame = new global::Xamarin.Forms.Frame();
                // The new NameScope is attached to the frame, so element names inside this
                // template resolve within the frame's scope rather than the page's.
                global::Xamarin.Forms.Internals.NameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(frame, nameScope);
                // A single-value Thickness gives the same padding of 24 on the left, top, right
                // and bottom.
                frame.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(24d));
                frame.SetValue(global::Xamarin.Forms.Frame.HasShadowProperty, true);
                // The corner radius is passed as a float literal to match the float type of
                // Frame.CornerRadiusProperty.
                frame.SetValue(global::Xamarin.Forms.Frame.CornerRadiusProperty, 5f);
                frame.SetValue(global::Xamarin.Forms.Frame.BorderColorProperty, global::Xamarin.Forms.Color.Black);
                frame.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
                // The label text is a fixed string set directly. It is not read from any binding
                // or view-model property.
                label.SetValue(global::Xamarin.Forms.Label.TextProperty, "Incident Location");
                label.SetValue(global::Xamarin.Forms.VisualElement.OpacityProperty, 1d);
                label.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Black);
                // The label becomes the frame's content only after its text, opacity and colour
                // have been set.
                frame.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, label);
                // Records the label's source position in the named XAML file, as a line and column
                // pair, with Xamarin.Forms visual diagnostics so tools can map the element back to
                // its markup.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(label, new System.Uri("Views\\CrashPreviewPage.xaml", global::System.UriKind.RelativeOrAbsolute), 78, 50);
                return frame;
            }
        }
        
        private sealed partial class __XamlGeneratedDataTemplateProvider1 {
            
            /// <summary>
            /// Same object-array field as in the first provider class.
            /// </summary>
            internal object[] parentValues;
            
            /// <summary>
            /// Page reference, typed with the fully qualified CrashPreviewPage name.
            /// </summary>
            internal ELVITRO.Software.IMAAPMobile.CrashPreviewPage root;
        }
    }
}
