/*
 * Sets up the MvvmCross application: registers every creatable "Service" type, makes
 * LoginViewModel the first screen, starts a logging session and registers the account repository.
 * Logger setup resolves IDeviceInformation and IPathHelper from the container. Any exception there
 * is caught and discarded, so InitializeDataAccess still runs after a logging failure.
 */
using Cheesebaron.MvxPlugins.Settings.Plugin;
using Galnolio.DataAccess;
using Galnolio.MvvmCross.Core;
using Galnolio.MvvmCross.Logger;
using MvvmCross.Platform;
using System;
using System.IO;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using TellaVan.DataAccess;
using TellaVan.Core.ViewModels;

namespace TellaVan.Core
{
    public class App : MvvmCross.Core.ViewModels.MvxApplication
    {
        public override void Initialize()
        {
            // Each creatable type whose name ends with "Service" is registered against its
            // interfaces as a lazy singleton, built once on first resolve and then shared.
            CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();

            RegisterAppStart<LoginViewModel>();

            InitializeLogger();
            InitializeDataAccess();
        }

        private void InitializeLogger()
        {
            try
            {
                var device = Mvx.Resolve<IDeviceInformation>();
                var parameters = new RequiredLogParameters()
                {
                    AppId = "TellaVan",
                    AppVersion = device.ReleaseVersion + "(" + device.BuildVersion + ")",
                    DeviceId = device.ID,
                    DeviceType = device.Model,
                    LogLevel = LogLevel.Release,
                    SessionId = Logger.NewSessionId(),
                    System = device.System,
                    SystemVersion = device.SystemVersion
                };

                var pathHelper = Mvx.Resolve<IPathHelper>();
                // The file handler and the log reader share this Logs folder under the database
                // directory, so the reader sees what the file handler writes.
                var directory = Path.Combine(pathHelper.DatabaseDirectory, "Logs");
                var logReader = new LogReader(directory);

                var fileHandler = new FileHandler(directory);
                // One combined handler wraps a web handler that posts with content type
                // application/xml, plus the file handler and the log reader.
                var logHandler = new CombinedHandler(new WebHandler(new Uri("https://logger.example/api/webapi/postlog"),
                                                                                "application/xml"),
                                                                                fileHandler, logReader);

                Logger.SessionStart(parameters, new XmlFormatter(), logHandler);
            }
            catch (Exception)
            {
            }
        }

        private void InitializeDataAccess()
        {
            // The factory builds a new AccountRepository on every resolve rather than sharing one
            // instance.
            Mvx.RegisterType<IAccountRepository>(() => new AccountRepository());
        }
    }
}
