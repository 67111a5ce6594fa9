namespace Dorlenia.Services
{
    /// <summary>
    /// Shortcuts into the manager's runtime settings; each access requires Instance and
    /// dorleniaSettings to be set.
    /// </summary>
    public static class SessionInfo
    {
        public static string CompanyName => ServicesManager.Instance.dorleniaSettings.companyName;

        public static string ProductID => ServicesManager.Instance.dorleniaSettings.productID;

        /// <summary>
        /// Throws if no session is open.
        /// </summary>
        public static string Username => ServicesManager.Instance.dorleniaSettings.Session.user.user;

        public static string Token => ServicesManager.Instance.dorleniaSettings.Session.token;

        public static MicroservicesStrategyType DefaultDorleniaServicesStrategy =>
            ServicesManager.Instance.dorleniaSettings.microServicesStrategy;

        public static ResourcesStrategyType DefaultResourcesStorage =>
            ServicesManager.Instance.dorleniaSettings.resourcesStrategy;
    }
}
