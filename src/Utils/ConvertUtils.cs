/*
 * Turns the API's codes for a service into the texts that the pages show.
 */
using Eonevpn.Core.Constants;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App.Utils
{
    public static class ConvertUtils
    {
        /// <summary>
        /// "StaticIp" and "Common" (SrvTypeCode names) give the static and dynamic texts; anything
        /// else, null or "" included, the empty-service text.
        /// </summary>
        public static string ToServiceType(string? code) => code switch
        {
            nameof(SrvTypeCode.StaticIp) => DisplayTexts.ServiceTypeStatic,
            nameof(SrvTypeCode.Common) => DisplayTexts.ServiceTypeDynamic,
            _ => DisplayTexts.ServiceTypeEmpty
        };

        /// <summary>
        /// "Normal" and "Billing" give the pay-type texts; anything else "-".
        /// </summary>
        public static string ToPayType(string? code) => code switch
        {
            "Normal" => DisplayTexts.PayTypeNormal,
            "Billing" => DisplayTexts.PayTypeBilling,
            _ => "-"
        };

        /// <summary>
        /// Whether the API marks the service connected ("Y").
        /// </summary>
        public static bool IsConnection(string? connectType) => "Y".Equals(connectType);
    }
}
