using Get.Front.RemarkedPlugin.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface IFileRepositoryService
    {
        PathInfo GetDirectoryInfo(string directoryPath);
        Task<bool> SendFilesAsync(string url, List<string> filesFullNames);
        Task<bool> SendFileAsync(string url, string requestedFileFullPath);
    }
}
