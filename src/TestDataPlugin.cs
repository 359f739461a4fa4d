using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap
{
    /// <summary>
    /// The licence check: asks the vendor's licence server, at the address of the setting
    /// MultiLanguageSitemap:LicenceServerUrl, about the saved serial number for this store
    /// </summary>
    public class TestDataPlugin
    {
        /// <summary>
        /// The placeholder serial number that install saves; it is no key
        /// </summary>
        public const string SerialNumberDemo = "DEMO";

        /// <summary>
        /// The serial number the plug-in is uninstalled with
        /// </summary>
        public const string UnSerialNumberDemo = "";

        public TestDataPlugin()
        {
            RefreshRegister();
        }

        /// <summary>
        /// The store address the licence is for
        /// </summary>
        public string StoreUrl { get; private set; }

        public bool IsRegisted { get; private set; }

        public bool IsExpired { get; private set; }

        public void RefreshRegister()
        {
            StoreUrl = EngineContext.Current.Resolve<IWebHelper>().GetStoreLocation();
            var serialNumber = EngineContext.Current.Resolve<ISettingService>().LoadSetting<MultiLanguageSitemapSettings>().SerialNumber ?? "";
            var server = EngineContext.Current.Resolve<IConfiguration>()["MultiLanguageSitemap:LicenceServerUrl"];
            IsRegisted = false;
            IsExpired = false;
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var answer = client.GetFromJsonAsync<LicenceAnswer>(
                    $"{server}?serialNumber={Uri.EscapeDataString(serialNumber)}&storeUrl={Uri.EscapeDataString(StoreUrl)}").GetAwaiter().GetResult();
                IsRegisted = answer.Registered;
                IsExpired = answer.Expired;
            }
            catch (Exception)
            {
                //a server that cannot be reached, or an answer that cannot be read, registers nothing
            }
        }

        private record LicenceAnswer(bool Registered, bool Expired);
    }
}
