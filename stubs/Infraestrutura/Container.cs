// Stand-in for the platform's dependency container (Solribex.Infraestrutura.Dependency), a thin
// layer over Microsoft.Extensions.DependencyInjection. Presenters and factories resolve for any model.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Presentation.View;

namespace Solribex.Infraestrutura.Dependency;

/// <summary>A set of registrations that a container is built from.</summary>
public abstract class ContainerBuilder
{
    public abstract void Register(IServiceCollection services);

    /// <summary>Builds one container from all the builders given.</summary>
    public static ServiceProvider Build(params ContainerBuilder[] builders)
    {
        var services = new ServiceCollection();
        services.AddTransient(typeof(Factory<>));
        services.AddTransient(typeof(PresenterBase<,,>));
        foreach (var builder in builders) builder.Register(services);
        return services.BuildServiceProvider();
    }
}

/// <summary>One registration: a type, its lifetime and whether it is also served under its interfaces.</summary>
public sealed class ContainerRegistration
{
    private readonly ServiceLifetime lifetime;
    private readonly bool withAbstractions;

    private readonly Type type;

    internal ContainerRegistration(Type type, ServiceLifetime lifetime, bool withAbstractions = false)
    {
        this.type = type;
        this.lifetime = lifetime;
        this.withAbstractions = withAbstractions;
    }

    public ContainerRegistration WithAbstractions() => new(type, lifetime, true);

    internal void Register(IServiceCollection services)
    {
        services.Add(new ServiceDescriptor(type, type, lifetime));
        if (!withAbstractions) return;
        foreach (var abstraction in type.GetInterfaces())
            services.Add(new ServiceDescriptor(abstraction, provider => provider.GetRequiredService(type), lifetime));
    }
}

/// <summary>A builder whose registrations are fixed when it is constructed.</summary>
public class ImmutableContainerBuilder : ContainerBuilder
{
    private readonly ContainerRegistration[] registrations = [];
    private readonly ContainerBuilder[] builders = [];

    public ImmutableContainerBuilder(IEnumerable<ContainerRegistration> registrations) =>
        this.registrations = registrations.ToArray();

    public ImmutableContainerBuilder(IEnumerable<ContainerBuilder> builders) => this.builders = builders.ToArray();

    public static ContainerRegistration CreateSingleton<T>() => new(typeof(T), ServiceLifetime.Singleton);

    public static ContainerRegistration CreateTransient<T>() => new(typeof(T), ServiceLifetime.Transient);

    public override void Register(IServiceCollection services)
    {
        foreach (var registration in registrations) registration.Register(services);
        foreach (var builder in builders) builder.Register(services);
    }
}
