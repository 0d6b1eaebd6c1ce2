/*
 * Starts the application and chooses between a validation run and a normal interactive session. It
 * creates the startup UI, hooks crash handlers when crash handling is enabled, registers UI and
 * DXF support, and sets up product and licensing information. In validation mode the controller is
 * routed to the validation UI and no main window is created. Otherwise the controller runs against
 * the startup UI, and the main window opens unless startup asks to exit. Unhandled exceptions are
 * logged, reported through the controller, and end the process.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Threading;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Validation;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Licensing;
using IXRARIX.UI.Controls;
using IXRARIX.UI.Utilities;
using static IXRARIX.UI.Validation.Validator;

namespace IXRARIX.ConcreteBending
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
	    /// <summary>
	    /// Created in OnStartup, so UIStream can only be read after startup has run.
	    /// </summary>
	    private StartupUI<Data.Change> StartUp;

		public System.IO.BinaryReader UIStream { get { return StartUp.Reader; } }
        #region event handlers

		private void OnStartup(object sender, StartupEventArgs e)
		{
		    StartUp = new StartupUI<Data.Change>("ConcreteBending");
            
            if (CrashHandler.HandleCrashes())
		    {
		        Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
		        AppDomain.CurrentDomain.UnhandledException += OnUnhandledExceptionEventHandler;
		    }
			// Keeps the application alive when the startup UI closes, so it ends only through
			// Shutdown or Environment.Exit.
			Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
			UIAssignment.SetUI();
			DXFSupport.SetInstance(new DXFFileSupport());
		    Product.Construct(IXRARIXProduct.CB, "ConcreteBending", 8, "8.00.0002", new DateTime(2024, 12, 1), "B0CD");
		    LicensingServices.CommercialStartup(false);

		    // The controller's UI is set before Startup is called; this branch returns without
		    // creating a main window.
		    if (Process.WantValidationMode(e.Args))
		    {
                //Hide the start up window.
		        StartUp.Close();

                //Redirect all the CB management functions to the ValidationUI
		        CB.Controller.SetUI(ValidationUI.Instance);
                //and start up the CB Controller without any input arguments
		        CB.Controller.Startup(null);

                //Override the actions for opening and importing files
		        ValidationActions.AddCommands();

                //and start things up with the validation specific actions
		        Process.RunValidation(IXRARIX.Data.Management.Controller<Data.Project, Data.Change>.ProductName, ValidationActions.Open, new string[] { CB.FileExtension });
		        return;
		    }
            CB.Controller.SetUI(StartUp);
		    // Shutdown is called explicitly here because of the explicit shutdown mode.
		    if (CB.Controller.Startup(e.Args) == IXRARIX.Data.Management.LaunchAction.Exit)
		    {
		        Shutdown();
		        return;
		    }

			StartUp.Close();
			MainWindow window = new MainWindow();
			MainWindow = window;
			window.Show();
		    LicensingServices.ShowStartupUI(window);

		}

	    protected override void OnExit(ExitEventArgs e)
	    {
	        LicensingServices.OnExit();
	    }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            SendCrashReport(e.Exception);
        }

        private void OnUnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception object may not be an Exception, and then null is reported.
            SendCrashReport(e.ExceptionObject as Exception);
        }

        private void SendCrashReport(Exception ex)
        {
            // Detaching first stops an exception raised while reporting from re-entering this
            // handler.
            Current.DispatcherUnhandledException -= OnDispatcherUnhandledException;

            Log.Error($"Crash: Graphic view is {IXRARIX.UI.Graphics.BaseGraphics.ActiveViewType}");
            CB.Controller.ReportCrash(ex);
            // Ends the process with code -1 after the report.
            Environment.Exit(-1);
        }
        #endregion
    }
}
