/*
 * Builds one static Unity container that wires the card-present API. Initialize stores the
 * settings, registers the settings, credentials and a shared logger, maps service interfaces to
 * implementations, and supplies factory lambdas for the OAuth service and terminal factory.
 * Resolve turns name/value pairs into constructor parameter overrides and builds instances from
 * that container. Initialize must run before Resolve, because the factory helpers read the
 * settings field it sets.
 */
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Services;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.OAuth.Client;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using ICredentials = TORDALOR.CardPresent.Settings.ICredentials;

namespace TORDALOR.CardPresent
{
    /// <summary>
    /// Handles the IoC for the CardPresent API
    /// </summary>
    public class DependencyManager
    {
        private static UnityContainer container = new UnityContainer();
        
        /// <summary>
        /// Read by CreateOAuthService and CreateTerminalFactory, which run at resolve time, not
        /// during Initialize.
        /// </summary>
        private static ICardPresentSettings settings;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Initialize(ICardPresentSettings settings, ICredentials credentials, ISettings terminalSettings)
        {
            DependencyManager.settings = settings;
            var logger = new LogService(settings.LogPath, settings.LogLevel, settings.LogExpiration);

            // AuthenticationService and the terminal factory are singletons shared by every
            // resolved processor. CardPresentProcessor is transient, so each Resolve builds a new
            // one and reruns its constructor checks.
            container
                .RegisterType<ICardPresentProcessor, CardPresentProcessor>()
                .RegisterInstance(settings)
                .RegisterInstance(credentials)
                .RegisterInstance(terminalSettings)
                .RegisterType<ITransactionServiceFactory, TransactionServiceFactory>()
                .RegisterType<IAuthenticationService, AuthenticationService>(Singleton())
                .RegisterType<IGatewayProcessingService, GatewayProcessingService>()
                .RegisterType<IOAuthService>(new PerResolveLifetimeManager(), new InjectionFactory((c) => CreateOAuthService(credentials)))
                .RegisterType<ISignatureValidator, SignatureValidator>()
                .RegisterType<ITerminalFactory>(Singleton(), new InjectionFactory((c) => CreateTerminalFactory(logger)))
                .RegisterInstance<ILogger>(logger);
        }

        /// <summary>
        /// Returns a new manager on each call, so each singleton registration gets its own manager.
        /// </summary>
        private static ContainerControlledLifetimeManager Singleton()
        {
            return new ContainerControlledLifetimeManager();
        }

        /// <summary>
        /// Called through the factory lambda, which captures the credentials object given to
        /// Initialize; ClientId and ClientKey are read when the service is built.
        /// </summary>
        private static IOAuthService CreateOAuthService(ICredentials credentials)
        {            
            return new OAuthService(settings.OAuthUrl, credentials.ClientId, credentials.ClientKey);
        }

        private static ITerminalFactory CreateTerminalFactory(ILogger logger)
        {            
            // Resolves the validator from the same container, which Initialize registers in the
            // same chain.
            return new TerminalFactory(settings.ModuleDirectory, Resolve<ISignatureValidator>(), logger);
        }

        /// <summary>
        /// Resolves this instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T Resolve<T>(params KeyValuePair<string, object>[] parameterOverrides)
        {
            // Example: passing ("logger", myLogger) replaces the constructor argument named
            // logger; with no pairs, resolution runs without overrides.
            var po = new List<ParameterOverride>();
            foreach (var kvp in parameterOverrides)
                po.Add(new ParameterOverride(kvp.Key, kvp.Value));
            return container.Resolve<T>(po.ToArray());
        }

        /// <summary>
        /// Registers a mapping from type TFrom to type TTo
        /// </summary>
        /// <typeparam name="TFrom"></typeparam>
        /// <typeparam name="TTo"></typeparam>
        internal static void RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            container.RegisterType<TFrom, TTo>();
        }

        /// <summary>
        /// Registers the instance.
        /// </summary>
        /// <typeparam name="TInterface">The type of the interface.</typeparam>
        /// <param name="instance">The instance.</param>
        internal static void RegisterInstance<TInterface>(TInterface instance)
        {
            container.RegisterInstance<TInterface>(instance);
        }
    }
}
