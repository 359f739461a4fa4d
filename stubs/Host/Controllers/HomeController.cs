// Stand-in admin home page of the shop platform: the plug-in's menu, the system warnings, its Configure link and Install/Uninstall.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Menu;

namespace Host.Controllers;

[Area("Admin")]
public class HomeController(BasePlugin plugin) : Controller
{
    public async Task<IActionResult> Index()
    {
        var menu = new SiteMapNode();
        var warnings = new SystemWarningCreatedEvent();
        if (plugin.PluginDescriptor.Installed)
        {
            if (plugin is IAdminMenuPlugin menuPlugin)
                await menuPlugin.ManageSiteMapAsync(menu);
            foreach (var consumer in HttpContext.RequestServices.GetServices<IConsumer<SystemWarningCreatedEvent>>())
                await consumer.HandleEventAsync(warnings);
        }
        return View("~/Views/Admin.cshtml", (menu, warnings, plugin));
    }

    [HttpPost]
    public async Task<IActionResult> Install()
    {
        // This installs at once, whereas nopCommerce only marks the plug-in and installs it after
        // the application restarts.
        if (!plugin.PluginDescriptor.Installed)
            await Platform.InstallAsync(plugin);
        return RedirectToAction(nameof(Index));
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall()
    {
        if (plugin.PluginDescriptor.Installed)
            await Platform.UninstallAsync(plugin);
        return RedirectToAction(nameof(Index));
    }
}
