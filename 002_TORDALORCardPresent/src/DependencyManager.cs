/*
 * Builds one process-wide Unity container that maps the card-present service interfaces to their
 * implementations, and lets other code get wired instances through Resolve. Initialize must run
 * before any Resolve. It stores the settings in a static field that the OAuth and terminal-factory
 * lambdas read later, at resolve time, and it registers the logger, settings, credentials and
 * terminal settings as instances. Types registered without a lifetime manager give a new object on
 * each resolve. The authentication service and terminal factory are kept as one instance per
 * container.
 */
using Microsoft.Practices.Unity;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Services;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.OAuth.Client;
using System.Collections.Generic;

namespace TORDALOR.CardPresent
{
    public class DependencyManager
    {
        /// <summary>
        /// Static, so every Resolve, RegisterType and RegisterInstance call in the process works
        /// against the same set of registrations.
        /// </summary>
        private static UnityContainer container = new UnityContainer();
        /// <summary>
        /// The factory lambdas below read OAuthUrl and ModuleDirectory from this field when a
        /// resolve happens, not when Initialize runs; it stays null until Initialize is called.
        /// </summary>
        private static ICardPresentSettings settings;

        public static void Initialize(ICardPresentSettings settings, ICredentials credentials, ISettings terminalSettings)
        {
            DependencyManager.settings = settings;
            // One logger is built here, registered as the ILogService instance and captured by the
            // terminal-factory lambda, so both paths share the same object and its settings.
            LogService logger = new LogService(settings.LogPath, settings.LogLevel, settings.LogExpiration);
            container
                .RegisterType<ICardPresentProcessor, CardPresentProcessor>()
                .RegisterInstance(settings)
                .RegisterInstance(credentials)
                .RegisterInstance(terminalSettings)
                .RegisterType<ITransactionServiceFactory, TransactionServiceFactory>()
                .RegisterType<IAuthenticationService, AuthenticationService>(Singleton())
                .RegisterType<IGatewayProcessingService, GatewayProcessingService>()
                .RegisterType<IOAuthService>(new InjectionFactory(c => CreateOAuthService()))
                .RegisterType<ISignatureValidator, SignatureValidator>()
                .RegisterType<ITerminalFactory>(Singleton(), new InjectionFactory(c => CreateTerminalFactory(logger)))
                .RegisterInstance<ILogService>(logger);
        }

        /// <summary>
        /// ContainerControlledLifetimeManager makes the container return the same instance on every
        /// resolve of that registration.
        /// </summary>
        private static LifetimeManager Singleton()
        {
            return new ContainerControlledLifetimeManager();
        }

        private static IOAuthService CreateOAuthService()
        {
            return new OAuthService(settings.OAuthUrl);
        }

        private static ITerminalFactory CreateTerminalFactory(ILogService logger)
        {
            // Gets the signature validator from the same container, so any later registration for
            // ISignatureValidator is the one the factory receives; this runs only when
            // ITerminalFactory is first resolved.
            return new TerminalFactory(settings.ModuleDirectory, Resolve<ISignatureValidator>(), logger);
        }

        public static T Resolve<T>(params KeyValuePair<string, object>[] parameterOverrides)
        {
            // Each pair becomes a ParameterOverride keyed by a constructor parameter name, e.g.
            // ("timeout", 30) replaces the argument named timeout. With no pairs the array is
            // empty and only the registrations are used.
            List<ParameterOverride> overrides = new List<ParameterOverride>();
            foreach (KeyValuePair<string, object> param in parameterOverrides)
            {
                overrides.Add(new ParameterOverride(param.Key, param.Value));
            }
            return container.Resolve<T>(overrides.ToArray());
        }

        internal static void RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            container.RegisterType<TFrom, TTo>();
        }

        internal static void RegisterInstance<TInterface>(TInterface instance)
        {
            container.RegisterInstance(instance);
        }

    }
}
