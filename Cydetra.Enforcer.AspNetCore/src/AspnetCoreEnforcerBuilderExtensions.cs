using Microsoft.Extensions.DependencyInjection;
using Cydetra.Enforcer.AspNetCore.PEP;
using Cydetra.Enforcer.AspNetCore.PIP;
using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.PIP;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Cydetra.Enforcer.AspNetCore
{
    /// <summary>
    /// Registration helpers for the enforcer pipeline. Deny handlers are tracked per
    /// DenyHandlerType in EnforcerBuilder.Items, so duplicate registrations are caught during
    /// start-up rather than at request time.
    /// </summary>
    public static class AspnetCoreEnforcerBuilderExtensions
    {
        /// <summary>
        /// Key in EnforcerBuilder.Items under which a List&lt;DenyHandlerType&gt; is kept. It holds
        /// one entry per successful deny handler registration.
        /// </summary>
        private const string DenyHandlersItemsKey = "RegisteredDenyHandlerTypes";


        /// <summary>
        /// Adds a provider of attribute values via .NETs built in Claims system to this PEP.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="options">
        /// Optional. This is a configuration to indicate the sensitivity of the Claims that will be made available
        /// to the PDP. Claims are made available as attributes with a corresponding claim type with the
        /// property AttributeType.Standard.
        /// Use the options action to declare the sensitivity of claims by their claim type. Any claim
        /// not registered here will be included as a NonSensitive attribute.
        /// 
        /// For example a claim of type 'user-id' for which a value of '111222' might be included as a NonSensitive
        /// attribute. Registering the claim type 'users-date-of-birth' with ClaimSensitivity.PII would result in the claim
        /// value being made available as a PII.
        /// </param>
        /// <returns></returns>
        public static EnforcerBuilder AddClaimsAttributeValueProvider(this EnforcerBuilder builder, Action<ClaimsAttributeProviderOptions> options)
        {
            // The three claim lists start empty so that, when the caller's action sets only some
            // of them, the rest are never null.
            Action<ClaimsAttributeProviderOptions> setup = o =>
            {
                o.SensitiveClaims = Array.Empty<string>();
                o.NonSensitiveClaims = Array.Empty<string>();
                o.PIIClaims = Array.Empty<string>();

                // A null options action is allowed. In that case all three lists stay empty.
                options?.Invoke(o);
            };

            // Configure calls accumulate. If this method is called twice, both setups run in order
            // and the later one overwrites the lists.
            builder.Services.Configure(setup);

            // AddHttpContextAccessor uses TryAdd, so repeating it across the provider helpers
            // registers the accessor only once.
            builder.Services.AddHttpContextAccessor();
            // This is a plain AddScoped, so calling this method twice registers a second
            // ClaimsAttributeValueProvider among the IAttributeValueProvider services.
            builder.Services.AddScoped<IAttributeValueProvider, ClaimsAttributeValueProvider>();

            return builder;
        }

        /// <summary>
        /// Adds a PEP handler for responding to denied requests or deny handlers with unresolved advice on this PEP pipeline.
        /// <br />
        /// This provides a MVC Razor based mechanism for rendering deny based responses. A custom Razor page can be provided
        /// to T will have added to it the validation outcome as model.
        /// </summary>
        /// <typeparam name="T">A custom view and controller for acting on a denied request or request where not all advice could be resolved.</typeparam>
        /// <returns></returns>
        public static EnforcerBuilder AddEnforcerAuthorizationRazorViewDenyHandler<T>
            (this EnforcerBuilder builder) where T : EnforcerAuthorizationViewDenyHandler
        {
            // Every View registration adds another IDDenyPageRenderer. A single-service resolve
            // returns the last one registered.
            builder.Services.AddScoped<IDenyPageRenderer, RazorRenderer>();
            // Throw means a second View deny handler fails start-up with
            // EnforcerConfigurationException. This also applies if it is mixed with the other View
            // overload or AddViewDenyHandler.
            AddDenyHandler<T>(builder, DenyHandlerType.View, MultipleDenyHandlerRegistrationBehavior.Throw);

            return builder;
        }
        /// <summary>
        /// Adds a PEP handler for responding to unresolved advice on this PEP pipeline.
        /// <br />
        /// This provides a MVC Razor based mechanism for rendering responses to requests where the PEP could not
        /// resolve all advice resulting from the PDP evaluation.
        /// A custom Razor page can be provided to T will have added to it the validation outcome as model.
        /// </summary>
        /// <typeparam name="T">A custom view and controller for acting on a denied request or request where not all advice could be resolved.</typeparam>
        /// <returns></returns>
        public static EnforcerBuilder AddEnforcerAuthorizationRazorViewDenyHandler<T>
            (this EnforcerBuilder builder, string viewPath) where T : new()
        {
            // The view path reaches RazorUnresolvedAdviceDenyHandler<T> through options rather
            // than through the type parameter.
            Action<RazorUnresolvedAdviceDenyHandlerOptions> setupOptions = o => o.ViewPath = viewPath;
            builder.Services.Configure(setupOptions);
            builder.Services.AddScoped<IDenyPageRenderer, RazorRenderer>();

            AddDenyHandler<RazorUnresolvedAdviceDenyHandler<T>>(builder, DenyHandlerType.View, MultipleDenyHandlerRegistrationBehavior.Throw);

            return builder;
        }
        /// <summary>
        /// Adds a PEP handler for responding to advice on this PEP pipeline that it could not resolve. Custom logic for
        /// for example fail, notify or log advice that could not be resolved.
        /// </summary>
        /// <typeparam name="T">A custom handler for actioning advice that the PEP could not resolve</typeparam>
        /// <returns></returns>
        public static EnforcerBuilder AddUnresolvedAdviceHandler<T>(this EnforcerBuilder builder) where T : class, IEnforcerUnresolvedAdviceHandler
        {
            // Not TryAdd. If both this and AddDefaultAdviceHandling are called, a single
            // GetRequiredService returns whichever was registered last.
            builder.Services.AddScoped<IEnforcerUnresolvedAdviceHandler, T>();
            return builder;
        }

        /// <summary>
        /// Adds a PEP handler for responding to denied requests or deny handlers with unresolved advice from this PEP pipeline.
        /// An EnforcerAuthorizationAttribute will be able to resolve this handler if it or endpoints are being
        /// expected to expect either types of response via Accept or Content-Type headers.
        /// <br />
        /// </summary>
        /// <typeparam name="T">A custom handler for cases where a deny handler is required for a View based response.</typeparam>
        /// <returns></returns>
        public static EnforcerBuilder AddViewDenyHandler<T>(this EnforcerBuilder builder) where T : class, IEnforcerDenyHandler
        {
            AddDenyHandler<T>(builder, DenyHandlerType.View, MultipleDenyHandlerRegistrationBehavior.Throw);
            return builder;
        }
        /// <summary>
        /// Adds a PEP handler for responding to denied requests or deny handlers with unresolved advice from this PEP pipeline.
        /// An EnforcerAuthorizationAttribute will be able to resolve this handler if it or endpoints are being
        /// expected to expect either types of response via Accept or Content-Type headers.
        /// <br />
        /// </summary>
        /// <typeparam name="T">A custom handler for cases where a deny handler is required for an API based response.</typeparam>
        /// <returns></returns>
        public static EnforcerBuilder AddApiDenyHandler<T>(this EnforcerBuilder builder) where T : class, IEnforcerDenyHandler
        {
            AddDenyHandler<T>(builder, DenyHandlerType.API, MultipleDenyHandlerRegistrationBehavior.Throw);
            return builder;
        }
        /// <summary>
        /// Adds a PEP handler for responding to denied requests or deny handlers with unresolved advice from this PEP pipeline.
        /// An EnforcerAuthorizationAttribute will be able to resolve this handler if it or endpoints are being
        /// expected to expect either types of response via Accept or Content-Type headers.
        /// 
        /// <br />
        /// HTTP 403 response with a JSON result of the PDP outcome
        /// </summary>
        /// <returns></returns>
        public static EnforcerBuilder AddJsonApiDenyHandler<T>(this EnforcerBuilder builder) where T : JsonEnforcerAuthorizationApiDenyHandler
        {
            AddDenyHandler<T>(builder, DenyHandlerType.API, MultipleDenyHandlerRegistrationBehavior.Throw);
            return builder;
        }
        /// <summary>
        /// Adds a PEP handler for responding to denied requests or deny handlers with unresolved advice from this PEP pipeline.
        /// An EnforcerAuthorizationAttribute will be able to resolve this handler if it or endpoints are being
        /// expected to expect either types of response via Accept or Content-Type headers.
        /// 
        /// <br />
        /// HTTP 403 response with application/json result of the PDP outcome
        /// </summary>
        /// <param name="options">Use of this handler may be parameterized. See other 'AddApiDenyHandler' methods</param>
        /// <returns></returns>
        public static EnforcerBuilder AddParameterizedJsonApiDenyHandler<T>(this EnforcerBuilder builder, Action<JsonEnforcerAuthorizationApiDenyHandlerOptions> options) where T : class, new()
        {
            // Checked at start-up so a handler type without EnforcerAdviceAttribute fails during
            // configuration instead of on the first denied request. inherit: true lets the
            // attribute sit on a base class.
            if (!typeof(T).IsDefined(typeof(EnforcerAdviceAttribute), inherit: true))
            {
                throw new EnforcerConfigurationException($"The type {typeof(T)}, or a base class, must be decorated with the {typeof(EnforcerAdviceAttribute)} attribute");
            }
            if (options == null)
            {
                // Services.Configure rejects a null action, so a no-op action is used instead and
                // the options keep their defaults.
                options = o => { };
            }

            builder.Services.Configure(options);
            AddDenyHandler<JsonEnforcerAuthorizationApiDenyHandler<T>>(builder, DenyHandlerType.API, MultipleDenyHandlerRegistrationBehavior.Throw);
            return builder;
        }

        /// <summary>
        /// Adds a default behavior for adopting any returned advice by the PDP and recognizing this ahead of the HTTP request being passed to the application. This is the same as calling 'AddUnresolvedAdviceHandler' and 'AddDefaultDenyHandling'
        /// </summary>
        /// <returns></returns>
        public static EnforcerBuilder AddDefaultAdviceHandling(this EnforcerBuilder builder)
        {
            // Calling this together with AddDefaultDenyHandling is harmless, because the default
            // deny handler uses Ignore on repeat.
            builder.Services.AddScoped<IEnforcerUnresolvedAdviceHandler, DefaultUnresolvedAdviceHandler>();
            return builder.AddDefaultDenyHandling();
        }
        /// <summary>
        /// Adds a default behavior for any registered deny handler behavior in this application. Declares a forbidding handler that is used in the absence of any other registered deny handler.
        /// </summary>
        /// <returns></returns>

        public static EnforcerBuilder AddDefaultDenyHandling(this EnforcerBuilder builder)
        {
            // Ignore makes this a no-op when a Default handler already exists. Every API or View
            // registration adds one implicitly, so calling this after AddApiDenyHandler does
            // nothing.
            AddDenyHandler<ForbidDenyHandler>(builder, DenyHandlerType.Default, MultipleDenyHandlerRegistrationBehavior.Ignore);
            return builder;
        }
        private static void AddDenyHandler<T>(EnforcerBuilder builder, DenyHandlerType type, MultipleDenyHandlerRegistrationBehavior multipleRegistrationBehavior) where T : class, IEnforcerDenyHandler
        {
            // At most one handler per DenyHandlerType. For example, AddApiDenyHandler followed by
            // AddJsonApiDenyHandler throws, because both are API.
            if (builder.IsDenyHandlerTypeAlreadyRegistered(type))
            {
                if (multipleRegistrationBehavior == MultipleDenyHandlerRegistrationBehavior.Ignore)
                {
                    return;
                }
                throw new EnforcerConfigurationException($"Deny handler of type {type} already registered");

            }

            //If a default deny handler has not been registered then do it now
            EnsureDefaultHandlingRegistered(builder, type);

            // Runs after EnsureDefaultHandlingRegistered, so for example a first AddApiDenyHandler
            // leaves the list as [Default, API].
            AddDenyHandler<T>(builder, type);
        }


        private static void EnsureDefaultHandlingRegistered(EnforcerBuilder builder, DenyHandlerType handlerTypeBeingAdded)
        {
            // A Default registration must not trigger a nested Default registration of its own.
            if (handlerTypeBeingAdded == DenyHandlerType.Default)
            {
                return;
            }
            if (!builder.IsDenyHandlerTypeAlreadyRegistered(DenyHandlerType.Default))
            {
                // Calls the two-argument overload directly so the duplicate check and the default
                // check are not repeated.
                AddDenyHandler<ForbidDenyHandler>(builder, DenyHandlerType.Default);
            }
        }
        private enum MultipleDenyHandlerRegistrationBehavior
        {
            Ignore, Throw
        }
        private static void AddDenyHandler<T>(
            EnforcerBuilder builder,
            DenyHandlerType type
            ) where T : class, IEnforcerDenyHandler
        {
            // T is registered as itself so the adapter factory below can resolve the concrete
            // handler from the same scope.
            builder.Services.AddScoped<T>();
            // Each handler is wrapped with its DenyHandlerType. EnforcerAuthorizationAttribute
            // enumerates all ITypedEnforcerDenyHandler services and chooses one by that type.
            builder.Services.AddScoped<ITypedEnforcerDenyHandler, TypedEnforcerDenyHandlerAdapter>(provider =>
            {
                return new TypedEnforcerDenyHandlerAdapter(provider.GetService<T>(), type);
            });

            // Recorded only after the services are added, so a type counts as registered once its
            // handler is in the container.
            builder.RememberDenyHandlerTypeRegistration(type);
        }
        private static void RememberDenyHandlerTypeRegistration(this EnforcerBuilder builder, DenyHandlerType type)
        {
            // The cast relies on the entry under DenyHandlersItemsKey having been created as a
            // List<DenyHandlerType> below.
            if (builder.Items.TryGetValue(DenyHandlersItemsKey, out var handlerTypeRegistrations))
            {
                ((List<DenyHandlerType>)handlerTypeRegistrations).Add(type);
            }
            else
            {
                var handlerTypeRegistrationList = new List<DenyHandlerType> { type };
                builder.Items.Add(DenyHandlersItemsKey, handlerTypeRegistrationList);
            }
        }

        private static bool IsDenyHandlerTypeAlreadyRegistered(this EnforcerBuilder builder, DenyHandlerType type)
        {
            return builder.Items.TryGetValue(DenyHandlersItemsKey, out var handlerTypeRegistrations)
                && ((List<DenyHandlerType>)handlerTypeRegistrations).Contains(type);
        }

        /// <summary>
        /// Adds a provider that allows values of Attributes to be programmed imperatively.
        /// </summary>
        /// <param name="builder">The target Enforcer builder</param>
        /// <returns>The configured <see cref="EnforcerBuilder"/> instance, allowing for further configuration.</returns>
        public static EnforcerBuilder AddDynamicAttributeValueProvider(this EnforcerBuilder builder)
        {
            // The concrete type is registered once, and both interfaces forward to it. Within one
            // request scope, values set through IDynamicAttributeValueProvider are therefore the
            // ones read through IAttributeValueProvider.
            builder.Services.AddScoped<DynamicAttributeValueProvider>();

            builder.Services.AddScoped<IAttributeValueProvider>(x => x.GetRequiredService<DynamicAttributeValueProvider>());

            builder.Services.AddScoped<IDynamicAttributeValueProvider>(x => x.GetRequiredService<DynamicAttributeValueProvider>());

            return builder;
        }

        /// <summary>
        /// Adds a provider of attribute values via Http Request to this PEP
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static EnforcerBuilder AddHttpRequestAttributeValueProvider(this EnforcerBuilder builder)
        {
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddScoped<IAttributeValueProvider, HttpRequestAttributeValueProvider>();

            return builder;
        }
    }
}
