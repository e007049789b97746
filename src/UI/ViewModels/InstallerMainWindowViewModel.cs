/*
 * Drives the setup window of a bootstrapper-based installer by turning bootstrapper engine events
 * into wizard pages, progress values and feature selections. The constructor reads engine
 * variables, builds the feature tree from the bundle data, creates the commands, subscribes to the
 * bootstrapper events and builds the wizard pages, in that order. Detect events mark the state and
 * which features are installed. OnDetectComplete then sets the default feature checks and may plan
 * an action itself, and each command that starts work calls PlanLaunchAction. During planning each
 * feature's IsChecked decides whether it is installed or removed. Apply and execute events update
 * progress on the UI thread through the interaction service, and ApplyComplete picks the final
 * page from the recorded errors, the status and the planned action.
 */
using System.Collections.ObjectModel;
using System.Text;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Deployment.WindowsInstaller;
using Newtonsoft.Json;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using B3.CoreKit;
using B3.WindowsApiCodePackKit;

namespace Bundle.UI
{
	/// <summary>
	/// MEF export with a non-shared policy, so each import of this view model gets its own instance
	/// with its own engine subscriptions.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class InstallerMainWindowViewModel : BindableBase, IInstallerViewModel
	{
		#region Fields

		/// <summary>
		/// Source of all detect, plan, apply and execute events handled below; it also holds the
		/// command-line action and display mode read in OnDetectComplete.
		/// </summary>
		BootstrapperApplication _bootstrapper;
		Engine _engine;
		/// <summary>
		/// Bundle metadata used for the window name, the feature list and the package display
		/// names.
		/// </summary>
		BootstrapperApplicationData _bootstrapperData;
		/// <summary>
		/// The action last handed to the engine by PlanLaunchAction; ApplyComplete reads it to
		/// choose between the uninstall and install completion pages and to decide whether a
		/// post-install process is offered.
		/// </summary>
		LaunchAction _launchAction;

		/// <summary>
		/// Product codes reported by DetectRelatedBundle. A non-empty set makes default feature
		/// checks follow the related product, and GetPackageName uses it to name related bundles.
		/// </summary>
		HashSet<string> _relatedBundles = new HashSet<string>();
		/// <summary>
		/// Every feature, roots and children alike, keyed by FeatureViewModel.ToKey(). Detect and
		/// plan handlers look features up here with keys built as packageId:featureId.
		/// </summary>
		Dictionary<string, FeatureViewModel> _featureModels = new Dictionary<string, FeatureViewModel>();
		/// <summary>
		/// Filled by the bootstrapper Error event; any entry makes ApplyComplete treat the run as
		/// cancelled, and the same collection is shown on every completion page.
		/// </summary>
		ObservableCollection<string> _errors = new ObservableCollection<string>();

		/// <summary>
		/// Engine variable names read in the constructor; the install folder name is also written
		/// back by the install command and used as the property-change name for InstallFolder.
		/// </summary>
		const string _installFolderProperty = "InstallFolder";
		const string _productNameProperty = "ProductName";
		const string _productTitleProperty = "ProductMsiName";
		const string _postInstallProcessProperty = "PostInstallProcess";
		const string _postInstallProcessDescriptionProperty = "PostInstallProcessDescription";
		/// <summary>
		/// MEF sets imported fields after the importing constructor returns, so only code that runs
		/// later, such as commands and event handlers, may use this service.
		/// </summary>
		[Import]
		IUIInteractionService _interactionService;

		InstallationState _state;
		InstallationType _installationType;

		bool _downgrade;

		int _localProgress;
		int _globalProgress;

		string _message;
		string _currentPackage;

		string _installFolder;

		bool _installing;
		bool _cancelling;
		bool _restartRequired;
		bool _launchPostInstallProcess;

		DelegateCommand _exitCommand;
		DelegateCommand _restartCommand;
		DelegateCommand _attemptCancelCommand;
		DelegateCommand _installFeaturesCommand;
		DelegateCommand _installCommand;
		DelegateCommand _modifyCommand;
		DelegateCommand _repairCommand;
		DelegateCommand _uninstallCommand;

		#endregion

		#region Constructors

		[ImportingConstructor]
		public InstallerMainWindowViewModel(BootstrapperApplication bootstrapper, Engine engine)
		{
			_bootstrapper = bootstrapper;
			_engine = engine;

			_bootstrapperData = new BootstrapperApplicationData();
			// Each variable is copied only when the engine defines it, so a missing one leaves its
			// property null.
			if (engine.StringVariables.Contains(_installFolderProperty))
			{
				InstallFolder = engine.StringVariables[_installFolderProperty];
			}

			Name = $"{_bootstrapperData.Data.Name} Setup";

			if (engine.StringVariables.Contains(_productNameProperty))
			{
				ProductName = engine.StringVariables[_productNameProperty];
			}

			if (engine.StringVariables.Contains(_productTitleProperty))
			{
				ProductTitle = engine.StringVariables[_productTitleProperty];
			}

			if (engine.StringVariables.Contains(_postInstallProcessProperty))
			{
				// FormatVariable is used here, unlike the plain reads above, so any engine
				// variable references inside these two values are expanded.
				PostInstallProcess = engine.FormatVariable(_postInstallProcessProperty);
			}

			if (engine.StringVariables.Contains(_postInstallProcessDescriptionProperty))
			{
				PostInstallProcessDescription = engine.FormatVariable(_postInstallProcessDescriptionProperty);
			}

			// Commands must exist before the wizard is built because pages receive them. They must
			// also exist before any State or Installing change, since those setters re-evaluate
			// the command fields.
			InitFeatures();
			InitCommands(engine);

			InitBootstrapper(bootstrapper);
			// Runs after ProductTitle and ProductName are read because page messages interpolate
			// them once, when the pages are created.
			InitWizard();
		}

		void InitFeatures()
		{
			// Holds only root features; descendants are reached through each feature's Children.
			Features = new List<FeatureViewModel>();

			var childrenByParentId = new Dictionary<string, List<FeatureViewModel>>();

			// Children are grouped under package id plus parent id so that features with equal ids
			// in different packages do not mix.
			Func<FeatureViewModel, string> generateParentKey = x => $"{x.PackageId}:{x.ParentId}";

			foreach (var packageFeature in _bootstrapperData.Data.PackageFeatures)
			{
				// UIDisallowAbsent locks a feature and forces it on by default. Otherwise
				// FavorAdvertise turns the default off. For example, attributes None give enabled
				// and on, FavorAdvertise gives enabled and off, and UIDisallowAbsent gives
				// disabled and on.
				bool isEnabled = !packageFeature.Attributes.HasFlag(FeatureAttributes.UIDisallowAbsent);
				bool installByDefault = packageFeature.Attributes.HasFlag(FeatureAttributes.UIDisallowAbsent) || (!packageFeature.Attributes.HasFlag(FeatureAttributes.FavorAdvertise));

				var feature = new FeatureViewModel()
				{
					Id = packageFeature.Id,
					ParentId = packageFeature.ParentId,
					PackageId = packageFeature.PackageId,
					Title = packageFeature.Title,
					Description = packageFeature.Description,
					Level = packageFeature.Level,
					InstallByDefault = installByDefault,
					IsExpanded = packageFeature.DisplayType == FeatureDisplayType.Expand,
					IsEnabled = isEnabled,
					IsVisible = packageFeature.DisplayType != FeatureDisplayType.Hidden,
				};
				// Lets the install-features command re-evaluate whenever a checkbox changes.
				feature.PropertyChanged += OnFeaturePropertyChanged;

				string parentKey = generateParentKey(feature);
				List<FeatureViewModel> children;
				if (!childrenByParentId.TryGetValue(parentKey, out children))
				{
					children = new List<FeatureViewModel>();
					childrenByParentId.Add(parentKey, children);
				}
				children.Add(feature);

				// Dictionary.Add throws if two features produce the same key.
				_featureModels.Add(feature.ToKey(), feature);

				// Features without a parent are the tree roots shown directly.
				if (String.IsNullOrEmpty(feature.ParentId))
				{
					this.Features.Add(feature);
				}
			}
			foreach (FeatureViewModel feature in this.AllFeatures)
			{
				// Each feature takes the group whose parent key equals its own ToKey(). The group
				// is ordered by Level then Title, and Children stays null when no group matches.
				feature.Children = childrenByParentId.GetValueOrDefault(feature.ToKey())?.OrderBy(x => x.Level).ThenBy(x => x.Title).ToList();
			}
		}

		void InitWizard()
		{
			// Pages are later found by name, and the first argument of each page built here is the
			// WizardPage value as a string, which ties the page to SelectPage calls.
			Wizard = new WizardViewModel();

			// The cancel confirmation's no answer returns to the previous page, which is also
			// where CancelCommand goes while installing.
			Wizard.Pages.Add(new ConfirmPageViewModel(WizardPage.ConfirmCancel.ToString(), "Are you sure you want to cancel setup?", CancelCommand, PreviousPageCommand));
			Wizard.Pages.Add(new InstallSettingsPageViewModel(this));
			Wizard.Pages.Add(new SelectFeaturesPageViewModel(this));
			Wizard.Pages.Add(new ConfirmFeaturesPageViewModel(this));
			Wizard.Pages.Add(new InstallProgressPageViewModel(this));
			Wizard.Pages.Add(new ModifySettingsPageViewModel(this));
			Wizard.Pages.Add(new ConfirmPageViewModel(WizardPage.ConfirmUninstall.ToString(), $"{ProductTitle} will be removed from the computer. Do you want to continue?", UninstallCommand, PreviousPageCommand));
			Wizard.Pages.Add(new ConfirmPageViewModel(WizardPage.ConfirmRepair.ToString(), $"{ProductTitle} will be repaired. Do you want to continue?", RepairCommand, PreviousPageCommand));
			Wizard.Pages.Add(new SetupCompletePageViewModel(WizardPage.InstallComplete.ToString(), this, "Setup Complete!", "All specified components have been installed successfully.", Errors, ExitCommand, RestartCommand));
			Wizard.Pages.Add(new SetupCompletePageViewModel(WizardPage.UninstallComplete.ToString(), this, "Setup Complete!", "All specified components have been uninstalled successfully.", Errors, ExitCommand, RestartCommand));
			Wizard.Pages.Add(new SetupCompletePageViewModel(WizardPage.Cancelled.ToString(), this, "Setup Cancelled", "The operation was cancelled.  No changes have been made.", Errors, ExitCommand, RestartCommand));
			Wizard.Pages.Add(new SetupCompletePageViewModel(WizardPage.IncompatiblePlatform.ToString(), this, "Incompatible Platform", "You have a 32-bit operating system and are trying to install a 64-bit application. To use this application, please use a 32-bit version of the installer.", Errors, ExitCommand, RestartCommand));
			Wizard.Pages.Add(new SetupCompletePageViewModel(WizardPage.DowngradeDetected.ToString(), this, "Downgrade Detected", $"A newer version of TorbeTra {ProductName} is already installed. Installation of this version cannot continue.  To remove the existing version of this product, use Add/Remove Programs on the Control Panel.", Errors, ExitCommand, RestartCommand));

			// Starts on the second page added, the install settings page, until DetectBegin
			// selects the install or modify settings page.
			Wizard.CurrentPage = Wizard.Pages[1];
		}

		void InitCommands(Engine engine)
		{
			_exitCommand = new DelegateCommand(() =>
			{
				// Starts the post-install process only if the user left the option checked on the
				// completion page.
				if (LaunchPostInstallProcess) { StartShellProcess(PostInstallProcess); }
				Exiting = true;
				_interactionService.CloseUIAndExit();
			}, () => Exiting || Complete);

			_restartCommand = new DelegateCommand(() =>
			{
				Exiting = true;
				RestartRequested = true;
				_interactionService.CloseUIAndExit();
			}, () => RestartRequired && (Exiting || Complete));

			_attemptCancelCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPage(WizardPage.ConfirmCancel.ToString());
			}, () => !Cancelling);

			CancelCommand = new DelegateCommand(() =>
			{
				// During installation, don't immediately cancel. Make sure the user wants to cancel.
				if (Installing)
				{
					// Marks the cancel request; the ExecuteProgress handler then answers each
					// progress callback with Cancel.
					Cancelling = true;
					Wizard.SelectPreviousPage();
				}
				else // not installing, no reason to confirm
				{
					ExitCommand.Execute(null);
				}
			}, () => true);

			PreviousPageCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPreviousPage();
			}, () => true);

			_installCommand = new DelegateCommand(() =>
			{
				// A blank folder is not written, so the engine keeps its own InstallFolder value.
				if (!String.IsNullOrWhiteSpace(InstallFolder))
				{
					engine.StringVariables[_installFolderProperty] = InstallFolder;
				}

				Wizard.SelectPage(WizardPage.InstallProgress.ToString());
				// The wizard moves to the progress page before planning, so the page is already
				// visible when ApplyBegin fires.
				PlanLaunchAction(LaunchAction.Install);
			}, () => !Installing && State == InstallationState.DetectedAbsent);

			_modifyCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPage(WizardPage.InstallProgress.ToString());
				PlanLaunchAction(LaunchAction.Modify);
			}, () => !Installing && State == InstallationState.DetectedPresent);

			_repairCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPage(WizardPage.InstallProgress.ToString());
				PlanLaunchAction(LaunchAction.Repair);
			}, () => !Installing && State == InstallationState.DetectedPresent);

			// This command and AttemptUninstallCommand only show confirmation pages; the
			// confirmation's yes button runs RepairCommand or UninstallCommand, which do the
			// planning.
			AttemptRepairCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPage(WizardPage.ConfirmRepair.ToString());
			}, () => true);

			_uninstallCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPage(WizardPage.InstallProgress.ToString());
				PlanLaunchAction(LaunchAction.Uninstall);
			}, () => !Installing && State == InstallationState.DetectedPresent);

			AttemptUninstallCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPage(WizardPage.ConfirmUninstall.ToString());
			}, () => true);

			BrowseCommand = new DelegateCommand(() =>
			{
				// A null result means the dialog was dismissed, and the current folder is kept.
				IUrl path = CustomCommonOpenFileDialog.SelectFolder();
				if (path != null)
				{
					InstallFolder = path.ToFileSystemPath();
				}
			}, () => true);

			SelectFeaturesCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPage(WizardPage.SelectFeatures.ToString());
			}, () => true);
			ResetDefaultFeaturesCommand = new DelegateCommand(() =>
			{
				foreach (FeatureViewModel feature in AllFeatures)
				{
					// Restores the defaults computed by SetFeatureDefaultInstallStates when
					// detection completed.
					feature.IsChecked = feature.IsCheckedDefault;
				}
			}, () => true);

			_installFeaturesCommand = new DelegateCommand(() =>
			{
				Wizard.SelectPage(WizardPage.ConfirmFeatures.ToString());
			}, () => ModifiedFeatures.OfType<FeatureViewModel>().Any());
		}

		void InitBootstrapper(BootstrapperApplication bootstrapper)
		{
			// Logging handlers are attached first, and multicast events call handlers in
			// subscription order, so each event is logged before the handlers below react to it.
			InitBootstrapperForLogging();

			bootstrapper.DetectBegin += delegate (object _, DetectBeginEventArgs ea)
			{
				_interactionService.RunOnUIThread(() =>
				{
					// Changing State re-evaluates the install, modify, repair and uninstall
					// commands, so only one path becomes available. Install needs an absent
					// product, and the other three need a present one.
					State = ea.Installed ? InstallationState.DetectedPresent : InstallationState.DetectedAbsent;

					WizardPage page = ea.Installed
										? WizardPage.ModifySettings
										: WizardPage.InstallSettings;

					Wizard.SelectPage(page.ToString());
				});
			};

			bootstrapper.DetectRelatedBundle += (sender, ea) =>
			{
				_relatedBundles.Add(ea.ProductCode);
				// The |= keeps Downgrade true once any related bundle reports a downgrade. This
				// handler does not marshal to the UI thread.
				Downgrade |= ea.Operation == RelatedOperation.Downgrade;
			};

			bootstrapper.DetectRelatedMsiPackage += delegate (object _, DetectRelatedMsiPackageEventArgs ea)
			{
				// Only major upgrades are examined. The installed product is queried through
				// Windows Installer, and its locally installed features are matched to this
				// bundle's package by feature name.
				if (ea.Operation == RelatedOperation.MajorUpgrade)
				{
					var product = new ProductInstallation(ea.ProductCode);
					if (product.IsInstalled)
					{
						foreach (var item in product.Features)
						{
							FeatureViewModel model;
							if (TryGetFeatureViewModel(ea.PackageId, item.FeatureName, out model))
							{
								// These flags become the default checks when related bundles were
								// detected and this product is not yet present.
								model.IsInstalledInRelated = item.State == Microsoft.Deployment.WindowsInstaller.InstallState.Local;
							}
						}
					}
				}
			};

			bootstrapper.DetectMsiFeature += (sender, ea) =>
			{
				FeatureViewModel feature;
				if (TryGetFeatureViewModel(ea.PackageId, ea.FeatureId, out feature))
				{
					feature.IsInstalled = ea.State == FeatureState.Local;
				}
			};

			bootstrapper.DetectComplete += OnDetectComplete;

			bootstrapper.PlanMsiFeature += delegate (object _, PlanMsiFeatureEventArgs ea)
			{
				FeatureViewModel feature;
				if (TryGetFeatureViewModel(ea.PackageId, ea.FeatureId, out feature))
				{
					// Features not found in the map are left with the state the engine proposed.
					ea.State = feature.IsChecked ? FeatureState.Local : FeatureState.Absent;
				}
			};

			bootstrapper.ApplyBegin += delegate (object _, ApplyBeginEventArgs ea)
			{
				_interactionService.RunOnUIThread(() =>
				{
					// Setting Installing re-evaluates the action, restart and exit commands.
					Installing = true;
					Wizard.SelectPage(WizardPage.InstallProgress.ToString());
				});
			};

			bootstrapper.ExecuteBegin += OnExecuteBegin;

			bootstrapper.ExecutePackageBegin += delegate (object _, ExecutePackageBeginEventArgs ea)
			{
				// The package name is resolved on the engine thread, and only the assignment is
				// marshalled. An unknown id is shown as the raw package id.
				string packageName = GetPackageName(ea.PackageId) ?? ea.PackageId;

				_interactionService.RunOnUIThread(() =>
				{
					CurrentPackage = packageName;
				});
			};

			bootstrapper.ExecutePackageComplete += (sender, ea) =>
			{
				_interactionService.RunOnUIThread(() =>
				{
					// Clears the package name and the last action text between packages.
					CurrentPackage = string.Empty;
					Message = string.Empty;
				});
			};

			bootstrapper.ExecuteProgress += delegate (object _, ExecuteProgressEventArgs ea)
			{
				if (Cancelling)
				{
					// The cancel request is passed back through the result of the next progress
					// callback, so it takes effect only once the engine reports progress.
					ea.Result = Result.Cancel;
				}

				_interactionService.RunOnUIThread(() =>
				{
					LocalProgress = ea.ProgressPercentage;
					GlobalProgress = ea.OverallPercentage;
				});
			};

			bootstrapper.ExecuteMsiMessage += delegate (object _, ExecuteMsiMessageEventArgs ea)
			{
				// Messages with fewer than two data fields are ignored.
				if (ea.Data.Count > 1)
				{
					if (ea.MessageType == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.InstallMessage.ActionData)
					{
						_interactionService.RunOnUIThread(() =>
						{
							// For action data the second field is the text shown under the
							// progress bar.
							Message = ea.Data[1];
						});
					}
					else if (ea.MessageType == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.InstallMessage.Warning)
					{
						// The first field becomes the dialog title and the second the message. The
						// prompt blocks this engine thread until the user answers, and a Cancel
						// answer leaves the result as the engine set it.
						var result = PromptWarning(ea.Data[0], ea.Data[1]);
						if (result == MessageBoxResult.OK)
						{
							ea.Result = Result.Ok;
						}
					}
				}
			};

			bootstrapper.ApplyComplete += delegate (object _, ApplyCompleteEventArgs ea)
			{
				// Either a recorded error or a negative status counts as cancelled. For example,
				// status 0 with one Error event still shows the Cancelled page.
				bool cancelled = (_errors.Count > 0) || (ea.Status < 0);

				WizardPage page = cancelled
									? WizardPage.Cancelled
									: _launchAction == LaunchAction.Uninstall
										? WizardPage.UninstallComplete
										: WizardPage.InstallComplete;

				_interactionService.RunOnUIThread(() =>
				{
					// The post-install process is offered only when it is defined, the run
					// succeeded, no restart is pending and the action was install, repair or
					// modify. Uninstall and layout never offer it.
					CanLaunchPostInstallProcess = PostInstallProcess != null
													&& !cancelled
													&& ea.Restart == ApplyRestart.None
													&& (_launchAction == LaunchAction.Install || _launchAction == LaunchAction.Repair || _launchAction == LaunchAction.Modify);
					LaunchPostInstallProcess = CanLaunchPostInstallProcess;

					Complete = true;
					// Only ApplyRestart.RestartRequired enables the restart command.
					RestartRequired = ea.Restart == ApplyRestart.RestartRequired;
					Wizard.SelectPage(page.ToString());
				});
			};

			bootstrapper.Shutdown += delegate (object _, ShutdownEventArgs ea)
			{
				if (RestartRequested)
				{
					// RestartRequested is set only by the restart command, which asks the engine
					// to restart while it shuts down.
					ea.Result = Result.Restart;
				}
			};

			bootstrapper.Error += delegate (object _, ErrorEventArgs ea)
			{
				// Entries read as code: message.
				_errors.Add($"{ea.ErrorCode}: {ea.ErrorMessage}");
			};

			bootstrapper.ExecuteFilesInUse += OnExecuteFilesInUse;
		}

		void InitBootstrapperForLogging()
		{
			_bootstrapper.ApplyBegin += (sender, ea) => LogEvent("ApplyBegin", ea);
			_bootstrapper.ApplyComplete += (sender, ea) => LogEvent("ApplyComplete", ea);
			_bootstrapper.ApplyPhaseCount += (sender, ea) => LogEvent("ApplyPhaseCount", ea);
			_bootstrapper.CacheAcquireBegin += (sender, ea) => LogEvent("CacheAcquireBegin", ea);
			_bootstrapper.CacheAcquireComplete += (sender, ea) => LogEvent("CacheAcquireComplete", ea);
			_bootstrapper.CacheAcquireProgress += (sender, ea) => LogEvent("CacheAcquireProgress", ea);
			_bootstrapper.CacheBegin += (sender, ea) => LogEvent("CacheBegin", ea);
			_bootstrapper.CacheComplete += (sender, ea) => LogEvent("CacheComplete", ea);
			_bootstrapper.CachePackageBegin += (sender, ea) => LogEvent("CachePackageBegin", ea);
			_bootstrapper.CachePackageComplete += (sender, ea) => LogEvent("CachePackageComplete", ea);
			_bootstrapper.CacheVerifyBegin += (sender, ea) => LogEvent("CacheVerifyBegin", ea);
			_bootstrapper.CacheVerifyComplete += (sender, ea) => LogEvent("CacheVerifyComplete", ea);
			_bootstrapper.DetectBegin += (sender, ea) => LogEvent("DetectBegin", ea);
			_bootstrapper.DetectCompatiblePackage += (sender, ea) => LogEvent("DetectCompatiblePackage", ea);
			_bootstrapper.DetectComplete += (sender, ea) => LogEvent("DetectComplete", ea);
			_bootstrapper.DetectForwardCompatibleBundle += (sender, ea) => LogEvent("DetectForwardCompatibleBundle", ea);
			_bootstrapper.DetectMsiFeature += (sender, ea) => LogEvent("DetectMsiFeature", ea);
			_bootstrapper.DetectPackageBegin += (sender, ea) => LogEvent("DetectPackageBegin", ea);
			_bootstrapper.DetectPackageComplete += (sender, ea) => LogEvent("DetectPackageComplete", ea);
			_bootstrapper.DetectPriorBundle += (sender, ea) => LogEvent("DetectPriorBundle", ea);
			_bootstrapper.DetectRelatedBundle += (sender, ea) => LogEvent("DetectRelatedBundle", ea);
			_bootstrapper.DetectRelatedMsiPackage += (sender, ea) => LogEvent("DetectRelatedMsiPackage", ea);
			_bootstrapper.DetectTargetMsiPackage += (sender, ea) => LogEvent("DetectTargetMsiPackage", ea);
			_bootstrapper.DetectUpdate += (sender, ea) => LogEvent("DetectUpdate", ea);
			_bootstrapper.DetectUpdateBegin += (sender, ea) => LogEvent("DetectUpdateBegin", ea);
			_bootstrapper.DetectUpdateComplete += (sender, ea) => LogEvent("DetectUpdateComplete", ea);
			_bootstrapper.Elevate += (sender, ea) => LogEvent("Elevate", ea);
			_bootstrapper.Error += (sender, ea) => LogEvent("Error", ea);
			_bootstrapper.ExecuteBegin += (sender, ea) => LogEvent("ExecuteBegin", ea);
			_bootstrapper.ExecuteComplete += (sender, ea) => LogEvent("ExecuteComplete", ea);
			_bootstrapper.ExecuteFilesInUse += (sender, ea) => LogEvent("ExecuteFilesInUse", ea);
			_bootstrapper.ExecuteMsiMessage += (sender, ea) => LogEvent("ExecuteMsiMessage", ea);
			_bootstrapper.ExecutePackageBegin += (sender, ea) => LogEvent("ExecutePackageBegin", ea);
			_bootstrapper.ExecutePackageComplete += (sender, ea) => LogEvent("ExecutePackageComplete", ea);
			_bootstrapper.ExecutePatchTarget += (sender, ea) => LogEvent("ExecutePatchTarget", ea);
			_bootstrapper.ExecuteProgress += (sender, ea) => LogEvent("ExecuteProgress", ea);
			// These handlers pass no arguments, so LogEvent logs only the event name for them.
			_bootstrapper.LaunchApprovedExeBegin += (sender, ea) => LogEvent("LaunchApprovedExeBegin");
			_bootstrapper.LaunchApprovedExeComplete += (sender, ea) => LogEvent("LaunchApprovedExeComplete", ea);
			_bootstrapper.PlanBegin += (sender, ea) => LogEvent("PlanBegin", ea);
			_bootstrapper.PlanCompatiblePackage += (sender, ea) => LogEvent("PlanCompatiblePackage", ea);
			_bootstrapper.PlanComplete += (sender, ea) => LogEvent("PlanComplete", ea);
			_bootstrapper.PlanMsiFeature += (sender, ea) => LogEvent("PlanMsiFeature", ea);
			_bootstrapper.PlanPackageBegin += (sender, ea) => LogEvent("PlanPackageBegin", ea);
			_bootstrapper.PlanPackageComplete += (sender, ea) => LogEvent("PlanPackageComplete", ea);
			_bootstrapper.PlanRelatedBundle += (sender, ea) => LogEvent("PlanRelatedBundle", ea);
			_bootstrapper.PlanTargetMsiPackage += (sender, ea) => LogEvent("PlanTargetMsiPackage", ea);
			_bootstrapper.Progress += (sender, ea) => LogEvent("Progress", ea);
			_bootstrapper.RegisterBegin += (sender, ea) => LogEvent("RegisterBegin");
			_bootstrapper.RegisterComplete += (sender, ea) => LogEvent("RegisterComplete", ea);
			_bootstrapper.ResolveSource += (sender, ea) => LogEvent("ResolveSource", ea);
			_bootstrapper.RestartRequired += (sender, ea) => LogEvent("RestartRequired", ea);
			_bootstrapper.Shutdown += (sender, ea) => LogEvent("Shutdown");
			_bootstrapper.Startup += (sender, ea) => LogEvent("Startup");
			_bootstrapper.SystemShutdown += (sender, ea) => LogEvent("SystemShutdown", ea);
			_bootstrapper.UnregisterBegin += (sender, ea) => LogEvent("UnregisterBegin", ea);
			_bootstrapper.UnregisterComplete += (sender, ea) => LogEvent("UnregisterComplete", ea);
		}

		void OnDetectComplete(object sender, DetectCompleteEventArgs e)
		{
			// On an incompatible platform no plan is made. The explanation page appears only in
			// full UI mode, and Exiting is set so the exit command becomes available.
			if (!_engine.EnsureCompatiblePlatform())
			{
				if (_bootstrapper.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full)
				{
					_interactionService.RunOnUIThread(() =>
					{
						Wizard.SelectPage(WizardPage.IncompatiblePlatform.ToString());
					});
				}
				Exiting = true;
			}
			else
			{
				// Defaults are computed after all detect events, because they depend on State, the
				// installed flags and the related bundles.
				SetFeatureDefaultInstallStates();

				// Uninstall and repair requested on the command line are planned at once, without
				// checking the detect status.
				if (_bootstrapper.Command.Action == LaunchAction.Uninstall)
				{
					_engine.Log(LogLevel.Verbose, "Invoking automatic plan for uninstall.");
					PlanLaunchAction(LaunchAction.Uninstall);
				}
				else if (_bootstrapper.Command.Action == LaunchAction.Repair)
				{
					_engine.Log(LogLevel.Verbose, "Invoking automatic plan for repair.");
					PlanLaunchAction(LaunchAction.Repair);
				}
				else if (e.Status >= 0)
				{
					if (_bootstrapper.Command.Action == LaunchAction.Layout)
					{
						PlanLaunchAction(LaunchAction.Layout);
					}
					else if (Downgrade)
					{
						_engine.Log(LogLevel.Verbose, "A newer version of the product is already installed.");
						if (_bootstrapper.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full)
						{
							_interactionService.RunOnUIThread(() =>
							{
								Wizard.SelectPage(WizardPage.DowngradeDetected.ToString());
							});
						}
						Exiting = true;
					}
					else if (_bootstrapper.Command.Display != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full)
					{
						if (_bootstrapper.Command.Action == LaunchAction.Modify)
						{
							_engine.Log(LogLevel.Verbose, "Invoking automatic plan for modify.");
							PlanLaunchAction(LaunchAction.Modify);
						}
						else
						{
							_engine.Log(LogLevel.Verbose, "Invoking automatic plan for install.");
							PlanLaunchAction(LaunchAction.Install);
						}
					}
				}
			}
		}

		void OnExecuteBegin(object sender, ExecuteBeginEventArgs ea)
		{
			// Keeps asking while another Windows Installer session is running. Retry checks again,
			// and Cancel aborts the execute phase and leaves the loop. The prompt blocks the
			// engine thread on each pass.
			while (MsiHelper.IsWindowsInstallerRunning())
			{
				if (PromptInstallationRunning() == MessageBoxResult.Cancel)
				{
					ea.Result = Result.Abort;
					break;
				}
			}
		}

		void OnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs ea)
		{
			List<string> applications = new List<string>();

			foreach (var file in ea.Files)
			{
				// Only entries carrying a process id are listed. For example, from a.dll and
				// App.exe (Process Id: 42), only the second entry is shown.
				if (file.Contains("(Process Id:"))
				{
					applications.Add(file);
				}
			}

			if (applications.Count > 0)
			{
				var result = PromptCloseApplication(applications);
				// Retry lets the engine try the files again, while Cancel aborts. With no listed
				// application the engine decides what to do.
				ea.Result = (result == MessageBoxResult.OK) ? Result.Retry : Result.Abort;
			}
			else
			{
				ea.Result = Result.None;
			}
		}

		public void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is blocked whenever the exit command is not allowed. A blocked close then
			// opens the cancel confirmation unless a cancel is already in progress.
			e.Cancel = !ExitCommand.CanExecute(null);
			if (e.Cancel && AttemptCancelCommand.CanExecute(null))
			{
				AttemptCancelCommand.Execute(null);
			}
		}

		#endregion

		#region Event Handlers

		void OnFeaturePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsChecked")
			{
				_installFeaturesCommand.RaiseCanExecuteChanged();
			}
		}

		#endregion

		#region Methods

		void LogEvent(string eventName, EventArgs arguments = null)
		{
			// Event arguments are serialized to JSON so each log line carries all their public
			// values.
			_engine.Log(LogLevel.Verbose, (arguments == null)
					? $"EVENT: {eventName}"
					: $"EVENT: {eventName} ({JsonConvert.SerializeObject(arguments)})");
		}

		void PlanLaunchAction(LaunchAction action)
		{
			// Plan is called before the action is recorded; ApplyComplete relies on _launchAction
			// matching the most recent plan.
			_engine.Plan(action);
			_launchAction = action;
		}

		string GetPackageName(string packageId)
		{
			// A package in the bundle data is named by its display name. A related bundle's
			// product code is named after this bundle, and anything else returns null.
			if (_bootstrapperData.Data.Packages.FirstOrDefault(x => x.Id == packageId) is Package package)
			{
				return package.DisplayName;
			}

			if (_relatedBundles.Contains(packageId))
			{
				return _bootstrapperData.Data.Name;
			}

			return null;
		}

		bool TryGetFeatureViewModel(string packageId, string featureId, out FeatureViewModel featureViewModel)
		{
			// Must use the same packageId:featureId form as the keys stored from ToKey(), or
			// detect and plan handlers silently skip the feature.
			string key = $"{packageId}:{featureId}";
			return _featureModels.TryGetValue(key, out featureViewModel);
		}

		void SetFeatureDefaultInstallStates()
		{
			foreach (FeatureViewModel feature in _featureModels.Values)
			{
				// A present product checks what is installed. Otherwise, after a related bundle is
				// detected, it checks what the related product had, else the authoring default.
				// For example, an absent product with no related bundles and FavorAdvertise gives
				// unchecked.
				feature.IsCheckedDefault = State == InstallationState.DetectedPresent
											? feature.IsInstalled
											: _relatedBundles.Any()
												? feature.IsInstalledInRelated
												: feature.InstallByDefault;
				feature.IsChecked = feature.IsCheckedDefault;
			}
		}

		MessageBoxResult PromptCloseApplication(IList<string> names)
		{
			var message = new StringBuilder();
			// One name gives application and more give applications.
			message.AppendLine($"Please close the following application{(names.Count > 1 ? "s" : string.Empty)} before continuing:");
			message.AppendLine();
			foreach (string name in names)
			{
				message.AppendLine(name);
			}
			var settings = new MetroDialogSettings()
			{
				AffirmativeButtonText = "Retry",
				NegativeButtonText = "Cancel"
			};
			// Blocks on the dialog's task result; these prompts are called from engine event
			// handlers and wait there for the user.
			return _interactionService.ShowMessageBoxAsync("Application Running", message.ToString(), settings).Result;
		}

		MessageBoxResult PromptInstallationRunning()
		{
			var settings = new MetroDialogSettings()
			{
				AffirmativeButtonText = "Retry",
				NegativeButtonText = "Cancel"
			};
			return _interactionService.ShowMessageBoxAsync("Installation Running", "Another installation is in progress.  You must complete that installation before continuing this one.", settings).Result;
		}

		/// <summary>
		/// Button texts default to OK and Cancel when not given.
		/// </summary>
		MessageBoxResult PromptWarning(string title, string message, string affirmativeButtonText = null, string negativeButtonText = null)
		{
			var settings = new MetroDialogSettings()
			{
				AffirmativeButtonText = affirmativeButtonText ?? "OK",
				NegativeButtonText = negativeButtonText ?? "Cancel"
			};
			return _interactionService.ShowMessageBoxAsync(title, message, settings).Result;
		}

		Process StartShellProcess(string args)
		{
			// Runs the post-install command line through cmd.exe /c, so the string is interpreted
			// by the command shell.
			return ProcessHelper.StartProcess(null, new Url("cmd.exe", UrlParseOptions.None, UriKind.RelativeOrAbsolute), false, $"/c {args}");
		}

		#endregion

		#region Properties

		public WizardViewModel Wizard { get; private set; }

		public InstallationState State
		{
			get
			{
				return _state;
			}
			set
			{
				// Re-evaluates every command whose availability depends on the detected state.
				SetProperty(ref _state, value);
				_installCommand.RaiseCanExecuteChanged();
				_uninstallCommand.RaiseCanExecuteChanged();
				_modifyCommand.RaiseCanExecuteChanged();
				_repairCommand.RaiseCanExecuteChanged();
			}
		}

		public InstallationType InstallationType
		{
			get
			{
				return _installationType;
			}
			set
			{
				SetProperty(ref _installationType, value);
			}
		}

		public bool Downgrade
		{
			get
			{
				return _downgrade;
			}
			set
			{
				SetProperty(ref _downgrade, value);
			}
		}

		public int LocalProgress
		{
			get
			{
				return _localProgress;
			}
			set
			{
				SetProperty(ref _localProgress, value);
			}
		}

		public int GlobalProgress
		{
			get
			{
				return _globalProgress;
			}
			set
			{
				SetProperty(ref _globalProgress, value);
			}
		}
		public string Message
		{
			get
			{
				return _message;
			}
			set
			{
				SetProperty(ref _message, value);
			}
		}
		public string CurrentPackage
		{
			get
			{
				return _currentPackage;
			}
			set
			{
				SetProperty(ref _currentPackage, value);
			}
		}
		public ObservableCollection<string> Errors
		{
			get
			{
				return _errors;
			}
		}

		public string InstallFolder
		{
			get
			{
				return _installFolder;
			}
			set
			{
				// Raises the change under the engine variable name, which is also the property's
				// own name.
				SetProperty(ref _installFolder, value, _installFolderProperty);
			}
		}

		public bool Installing
		{
			get
			{
				return _installing;
			}
			set
			{
				// Installing gates the action commands and is passed to restart and exit so they
				// re-evaluate too.
				SetProperty(ref _installing, value);
				_installCommand.RaiseCanExecuteChanged();
				_uninstallCommand.RaiseCanExecuteChanged();
				_modifyCommand.RaiseCanExecuteChanged();
				_repairCommand.RaiseCanExecuteChanged();
				_restartCommand.RaiseCanExecuteChanged();
				_exitCommand.RaiseCanExecuteChanged();
			}
		}

		public bool Cancelling
		{
			get
			{
				return _cancelling;
			}
			set
			{
				// Once cancelling, AttemptCancelCommand is disabled, so closing the window again
				// does not reopen the confirmation page.
				SetProperty(ref _cancelling, value);
				_attemptCancelCommand.RaiseCanExecuteChanged();
				_exitCommand.RaiseCanExecuteChanged();
				_restartCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Set only by the exit and restart commands and by the detect paths that stop setup.
		/// </summary>
		public bool Exiting { get; private set; }

		/// <summary>
		/// Set by ApplyComplete and, with Exiting, gates the exit and restart commands.
		/// </summary>
		public bool Complete { get; private set; }

		public bool RestartRequired
		{
			get
			{
				return _restartRequired;
			}
			private set
			{
				SetProperty(ref _restartRequired, value);
				_restartCommand.RaiseCanExecuteChanged();
			}
		}

		public bool RestartRequested { get; private set; }

		/// <summary>
		/// Computed once in ApplyComplete; LaunchPostInstallProcess starts with the same value and
		/// the user can clear it.
		/// </summary>
		public bool CanLaunchPostInstallProcess { get; private set; }

		public bool LaunchPostInstallProcess
		{
			get
			{
				return _launchPostInstallProcess;
			}
			set
			{
				SetProperty(ref _launchPostInstallProcess, value);
			}
		}

		public string Name { get; private set; }

		public string ProductName { get; private set; }

		public string ProductTitle { get; private set; }

		public string PostInstallProcess { get; private set; }

		public string PostInstallProcessDescription { get; set; }

		public IList Features { get; private set; }

		public IEnumerable AllFeatures
		{
			get
			{
				// Visits each root and, through Traverse, its descendants, treating null Children
				// as empty. The sequence is rebuilt on every enumeration.
				foreach (FeatureViewModel parent in this.Features)
				{
					foreach (var child in parent.Traverse(f => f.Children ?? Enumerable.Empty<FeatureViewModel>()))
					{
						yield return child;
					}
				}
			}
		}

		public IEnumerable ModifiedFeatures
		{
			get
			{
				// Features whose requested state differs from the detected one, which are the
				// changes a modify would make.
				return AllFeatures.Cast<FeatureViewModel>().Where(x => x.IsChecked != x.IsInstalled);
			}
		}

		public bool HasOptionalFeatures
		{
			get
			{
				// True when at least one feature can be toggled, that is, one without
				// UIDisallowAbsent.
				return AllFeatures.Cast<FeatureViewModel>().Any(x => x.IsEnabled);
			}
		}

		public ICommand ExitCommand => _exitCommand;

		public ICommand RestartCommand => _restartCommand;

		public ICommand AttemptCancelCommand => _attemptCancelCommand;

		public ICommand CancelCommand { get; private set; }

		public ICommand PreviousPageCommand { get; private set; }

		public ICommand SelectFeaturesCommand { get; private set; }

		public ICommand ResetDefaultFeaturesCommand { get; private set; }

		public ICommand InstallFeaturesCommand => _installFeaturesCommand;

		public ICommand InstallCommand => _installCommand;

		public ICommand ModifyCommand => _modifyCommand;

		public ICommand AttemptRepairCommand { get; private set; }

		public ICommand RepairCommand => _repairCommand;

		public ICommand AttemptUninstallCommand { get; private set; }

		public ICommand UninstallCommand => _uninstallCommand;

		public ICommand BrowseCommand { get; private set; }

		#endregion
	}
}
