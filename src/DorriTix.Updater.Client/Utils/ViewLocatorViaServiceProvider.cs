/*
 * Finds a view for a view model by turning the view model's type name into a view type name. It
 * then takes the view instance from the service provider, so views are built by dependency
 * injection.
 */
using DorriTix.Updater.Client.ViewModels;
using ReactiveUI;
using Splat;
using System;

namespace DorriTix.Updater.Client.Utils;

public class ViewLocatorViaServiceProvider : IViewLocator, IEnableLogger
{
    private readonly IServiceProvider _provider;

    public ViewLocatorViaServiceProvider(IServiceProvider provider)
    {
        _provider = provider;
    }
    
    public IViewFor? ResolveView<T>(T? viewModel, string? contract = null)
    {
        var typeFullName = viewModel!.GetType().FullName;
        // Example: "DorriTix.Updater.Client.ViewModels.UpdaterBoxVm" becomes
        // "DorriTix.Updater.Client.View.UpdaterBox". Every "Models" in the name is removed, not
        // just the namespace part.
        var typeStr = (typeFullName is not null && typeFullName.EndsWith("Vm") ? typeFullName[..^2] : typeFullName)
            ?.Replace("Models", string.Empty);
        try
        {
            // Type.GetType with a bare full name searches only the calling assembly and the core
            // library. A null result falls through to the name with the Control suffix.
            var type = Type.GetType(typeStr!);
            // If the type is found but is not registered, or does not implement IViewFor, the
            // result is null and the Control name is never tried.
            if (type != null) return _provider.GetService(type) as IViewFor;

            typeStr += "Control";
            type = Type.GetType(typeStr);

            if (type is not null)
            {
                return _provider.GetService(type) as IViewFor;
            }
            
            this.Log().Error($"Could not find the view {typeStr} for view model {typeFullName}.");
            return null;
        }
        catch (Exception)
        {
            this.Log().Error("Could not instantiate view " + typeStr + ".");
            throw;
        }
    }
}
