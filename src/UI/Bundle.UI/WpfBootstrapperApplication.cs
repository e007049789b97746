/*
 * A Burn bootstrapper application that hosts the installer UI or runs silently. Run builds a MEF
 * container that exports this object, the engine and IUIInteractionService. It then formats the
 * install-folder and .NET runtime variables and calls Detect. In Full or Passive display it shows
 * the main window and pumps the WPF dispatcher. In any other display mode it plans Command.Action
 * and blocks on an AutoResetEvent. Plan and apply callbacks store the engine status as the exit
 * code, and Exit releases that wait. Two overrides adjust the engine's work: one points payload
 * resolution at the bundle's original source, the other skips repairing NetFx packages.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

[assembly: BootstrapperApplication(typeof(Bundle.UI.WpfBootstrapperApplication))]

namespace Bundle.UI
{
    public class WpfBootstrapperApplication : BootstrapperApplication, IUIInteractionService
    {
        /// <summary>
        /// Starts unsignaled. Only the silent path in Run waits on it, and Exit sets it once
        /// planning fails or apply finishes.
        /// </summary>
        private AutoResetEvent _resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// True only for Full and Passive; any other Display value takes the silent path in Run.
        /// </summary>
        private bool DisplayUI => Command.Display switch
        {
            Display.Full => true,
            Display.Passive => true,
            _ => false
        };

        /// <summary>
        /// Set only when DisplayUI is true; the IUIInteractionService members dereference it.
        /// </summary>
        private MetroWindow _installerMainWindow;
        /// <summary>
        /// Stays IntPtr.Zero in silent mode, and that zero value is then passed to Engine.Apply.
        /// </summary>
        private IntPtr _installerMainWindowHandle;
        /// <summary>
        /// Defaults to 0 and is overwritten by the plan or apply status before Engine.Quit reads
        /// it.
        /// </summary>
        private int _exitCode;


        protected override void Run()
        {
            Engine.Log(LogLevel.Standard, "Running install bootstrapper UI.");

            using CompositionContainer container = SetupCompositionContainer();

            // Runs before the window is created and before Detect, in both display modes.
            InitVariables(Engine);

            if (DisplayUI)
            {
                Engine.Log(LogLevel.Standard, "Creating a UI.");
                // The window is resolved by the contract name "InstallerMainWindow"; MEF throws if
                // there is not exactly one matching export.
                _installerMainWindow = container.GetExportedValue<MetroWindow>("InstallerMainWindow");
                // EnsureHandle creates the native window without showing it, so Apply and
                // GetMainWindowHandle have a handle before Show.
                _installerMainWindowHandle = new WindowInteropHelper(_installerMainWindow).EnsureHandle();
            }

            Engine.Detect();

            if (DisplayUI)
            {
                _installerMainWindow.Show();
                // Blocks this thread pumping WPF messages until the dispatcher shuts down; the UI
                // path never waits on _resetEvent.
                Dispatcher.Run();
            }
            else if (Engine.EnsureCompatiblePlatform())
            {
                // OnPlanComplete then either calls Apply or calls Exit. OnApplyComplete calls
                // Exit, which sets _resetEvent and releases the wait below.
                Engine.Plan(Command.Action);
                _resetEvent.WaitOne();
            }
            // Reached by both paths. If the platform check fails in silent mode, no plan runs and
            // Quit receives whatever _exitCode holds.
            Engine.Quit(_exitCode);
            Engine.Log(LogLevel.Standard, "Exiting bootstrapper.");
        }

        private void Exit()
        {
            // In UI mode Exit does nothing.
            if (!DisplayUI)
            {
                _resetEvent.Set();
            }

        }

        /// <summary>
        /// The catalog holds this assembly's parts, plus three instance exports. This object is
        /// exported both as BootstrapperApplication and as IUIInteractionService. The using
        /// declaration in Run disposes the container at the end of Run, after Quit.
        /// </summary>
        private CompositionContainer SetupCompositionContainer()
        {
            var catalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue<BootstrapperApplication>(this);
            // The type argument is inferred from the Engine property, so the export's contract is
            // Engine.
            container.ComposeExportedValue(Engine);
            container.ComposeExportedValue<IUIInteractionService>(this);
            return container;
        }

        /// <summary>
        /// Each variable is rewritten in place only if it already exists; an absent variable is
        /// left undefined rather than created.
        /// </summary>
        private void InitVariables(Engine engine)
        {
            // init variables regardless of display mode
            const string cInstallFolderName = "InstallFolderName";
            if (engine.StringVariables.Contains(cInstallFolderName))
            {
                engine.StringVariables[cInstallFolderName] = engine.FormatInstallFolderName(
                    engine.StringVariables[cInstallFolderName]);
            }

            const string cInstallFolder = "InstallFolder";
            if (engine.StringVariables.Contains(cInstallFolder))
            {
                engine.StringVariables[cInstallFolder] = engine.FormatInstallFolder(engine.StringVariables[cInstallFolder]);
            }

            InitDotNetRuntimeVariables(engine);
        }

        /// <summary>
        /// Both runtime flags are checked against one required version. For example, "6.0.5" yields
        /// Version 6.0.5 for both checks. A malformed string makes the Version constructor throw.
        /// Nothing is set when DotNetRuntime_RequiredVersion is absent.
        /// </summary>
        private void InitDotNetRuntimeVariables(Engine engine)
        {
            const string cRuntimeVersion = "DotNetRuntime_RequiredVersion";
            if (engine.StringVariables.Contains(cRuntimeVersion))
            {
                var requiredVersion = new Version(engine.StringVariables[cRuntimeVersion]);
                SetRuntimeInstalledVariable(engine, "DotNetRuntime_Installed", DotNetCoreInstallationHelper.NetCoreRuntime, requiredVersion);
                SetRuntimeInstalledVariable(engine, "AspNetCoreRuntime_Installed", DotNetCoreInstallationHelper.AspNetCoreRuntime, requiredVersion);
            }
        }

        private static void SetRuntimeInstalledVariable(Engine engine, string variableName, string runtimeName, Version requiredVersion)
        {
            var isInstalled = DotNetCoreInstallationHelper.IsRuntimeInstalled(runtimeName, requiredVersion);
            // Stored as the strings "1" or "0", not as numeric variables.
            engine.StringVariables[variableName] = isInstalled ? "1" : "0";
        }

        protected override void OnResolveSource(ResolveSourceEventArgs args)
        {
            base.OnResolveSource(args);
            // The bundle's original source, found by formatting the WixBundleOriginalSource
            // variable.
            var source = Engine.FormatString("[WixBundleOriginalSource]");
            // When the engine's local source already equals that value, args.Result is left as the
            // base call set it.
            if (args.LocalSource != source)
            {
                Engine.SetLocalSource(args.PackageOrContainerId, args.PayloadId, source);
                // Retry makes the engine resolve the payload again at the new location.
                args.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Retry;
            }
        }

        protected override void OnPlanPackageBegin(PlanPackageBeginEventArgs args)
        {
            // do not repair .NET Framework packages
            base.OnPlanPackageBegin(args);
            // For example, package "NetFx48" requesting Repair becomes None. Other request states
            // and other packages pass through unchanged. The null check keeps StartsWith from
            // being called on a null id.
            if (args.State == RequestState.Repair
                && args.PackageId != null
                && args.PackageId.StartsWith("NetFx"))
            {
                args.State = RequestState.None;
            }
        }
        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            base.OnPlanComplete(args);
            // Status is an HRESULT: zero or positive means success, negative means failure.
            if (args.Status >= 0)
            {
                // In silent mode the handle is IntPtr.Zero.
                Engine.Apply(_installerMainWindowHandle);
            }
            else
            {
                // The failing HRESULT becomes the process exit code and Apply is never started.
                _exitCode = args.Status;
                Exit();
            }
        }

        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            base.OnApplyComplete(args);
            // Success or failure, the apply status becomes the exit code.
            _exitCode = args.Status;
            Exit();
        }

        #region IUIInteractionService
        public void ShowMessageBox(string message)
        {
            // BeginInvoke queues the box on the UI thread and returns at once, so the caller does
            // not wait for it to close.
            _installerMainWindow.Dispatcher.BeginInvoke(new System.Action(() => MessageBox.Show(message)));
        }

        public async Task<MessageBoxResult> ShowMessageBoxAsync(string title, string message, object settings)
        {
            // Dispatcher.Invoke runs the lambda on the UI thread and hands back the dialog's Task,
            // and awaiting that Task waits for the user's choice. If settings is not a
            // MetroDialogSettings, the cast yields null.
            var result = await _installerMainWindow.Dispatcher.Invoke(() =>
                DialogManager.ShowMessageAsync(_installerMainWindow, title, message, MessageDialogStyle.AffirmativeAndNegative, settings as MetroDialogSettings));
            // Affirmative maps to OK; any other result, such as Negative or Canceled, maps to
            // Cancel.
            return result == MessageDialogResult.Affirmative ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }

        public void CloseUIAndExit()
        {
            // Close is queued on the UI thread, so this returns before the window actually closes.
            _installerMainWindow.Dispatcher.BeginInvoke(new System.Action(() => _installerMainWindow.Close()));
        }

        public void RunOnUIThread(System.Action body)
        {
            // Queued asynchronously; exceptions from body surface on the UI thread, not to the
            // caller.
            _installerMainWindow.Dispatcher.BeginInvoke(body);
        }

        public IntPtr GetMainWindowHandle()
        {
            // IntPtr.Zero when no window was created.
            return _installerMainWindowHandle;
        }
        #endregion
    }
}
