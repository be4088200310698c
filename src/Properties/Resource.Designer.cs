using System.Resources;

namespace Get.Front.RemarkedPlugin.Properties
{
    internal static class Resource
    {
        private static readonly ResourceManager _resourceManager =
            new ResourceManager("Get.Front.RemarkedPlugin.Properties.Resource", typeof(Resource).Assembly);

        internal static string Execute => _resourceManager.GetString(nameof(Execute));

        internal static string UnlicensedError => _resourceManager.GetString(nameof(UnlicensedError));
    }
}
