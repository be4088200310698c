using Data.Abstractions;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Services
{
    public class FileRepositoryService : IFileRepositoryService, IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly ILoggerService _logger;
        private const string _pluginPath = "pluginPath";
        private const string _cashServerPath = "cashServer";
        private readonly string _pluginConfigPath = $"{_cashServerPath}/PluginConfigs/{SettingsHelper.FullPluginName}";
        private readonly string _pluginEntitiesStoragePath = $"{_cashServerPath}/EntitiesStorage/Plugins/{SettingsHelper.FullPluginName}";

        // Maximum size of a single file to send without archiving (20 MB)
        private const long MaxSingleFileSizeBytes = 20L * 1024 * 1024;

        // Maximum size of an archive (200 MB)
        private const long MaxArchiveSizeBytes = 200L * 1024 * 1024;

        public FileRepositoryService(ILoggerService logger)
        {
            _logger = logger;
            _httpClient = new HttpClient();

            var authHeader = Convert.ToBase64String(Encoding.ASCII.GetBytes("<username>:<password>"));
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", authHeader);
        }

        public PathInfo GetDirectoryInfo(string directoryPath)
        {
            var fullDirectoryPath = ResolveFullPath(directoryPath);

            var result = new PathInfo
            {
                Path = directoryPath,
                Items = new List<PathItem>()
            };

            foreach (var dir in Directory.GetDirectories(fullDirectoryPath))
            {
                var dirInfo = new DirectoryInfo(dir);
                result.Items.Add(new PathItem
                {
                    Name = dirInfo.Name,
                    Type = PathItemType.FOLDER,
                    IsReadonly = IsReadonly(directoryPath)
                });
            }

            foreach (var file in Directory.GetFiles(fullDirectoryPath))
            {
                var fileInfo = new FileInfo(file);
                result.Items.Add(new PathItem
                {
                    Name = fileInfo.Name,
                    Type = PathItemType.FILE,
                    IsReadonly = IsReadonly(directoryPath),
                    Size = GetFormatedSize(fileInfo.Length),
                    LastUpdate = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss")
                });
            }

            return result;
        }

        public async Task<bool> SendFilesAsync(string url, List<string> filesFullNames)
        {
            if (filesFullNames == null || !filesFullNames.Any())
                return false;

            // Single file is sent on its own
            if (filesFullNames.Count == 1)
                return await SendFileAsync(url, filesFullNames.First());

            // Resolve existing files
            var existingFiles = filesFullNames
                .Select(ResolvePathName)
                .Where(File.Exists)
                .ToList();

            if (!existingFiles.Any())
            {
                _logger?.Warn("No existing files to send");
                return false;
            }

            // Filter out files that exceed the overall archive size limit (200 MB)
            var filesExceedingSize = existingFiles.Where(f => new FileInfo(f).Length > MaxArchiveSizeBytes).ToList();
            if (filesExceedingSize.Any())
            {
                foreach (var f in filesExceedingSize)
                {
                    _logger?.Warn($"File {Path.GetFileName(f)} exceeds maximum size limit of 200MB and will not be sent");
                }
                existingFiles = existingFiles.Except(filesExceedingSize).ToList();
            }

            if (!existingFiles.Any())
                return false;

            // If total size fits into one 200mb archive > single archive
            // CreateFileBatches(existingFiles, MaxArchiveSizeBytes) will just return 1 batch in that case
            var allFilesBatches = CreateFileBatches(existingFiles, MaxArchiveSizeBytes);

            bool allSucceeded = true;
            int batchIndex = 0;

            foreach (var batch in allFilesBatches)
            {
                var zipArName = $"Files{(allFilesBatches.Count == 1 ? "" : $"_[{batchIndex}]")}_{DateTime.Now:dd-MM-yyyy_HH-mm-ss}.zip";
                var success = await ProcessAndSendFilesAsZip(url, batch, zipArName);

                if (!success)
                    allSucceeded = false;

                batchIndex++;
            }

            return allSucceeded;
        }

        public async Task<bool> SendFileAsync(string url, string requestedFileFullPath)
        {
            var fullFilePath = ResolveFullFileName(requestedFileFullPath);

            if (!File.Exists(fullFilePath))
                return false;

            var fileInfo = new FileInfo(fullFilePath);

            // Check file size
            if (fileInfo.Length > MaxArchiveSizeBytes || fileInfo.Length == 0)
            {
                _logger?.Warn($"File {Path.GetFileName(fullFilePath)} exceeds maximum size limit of 200MB or its size is 0MB and will not be sent");
                return false;
            }

            // If file size is less than 20MB, send it directly without archiving
            if (fileInfo.Length <= MaxSingleFileSizeBytes)
            {
                var tempFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(fullFilePath));

                if (!await TryCopyFileWithRetriesAsync(fullFilePath, tempFilePath))
                    return false;

                try
                {
                    return await SendFile(url, tempFilePath);
                }
                finally
                {
                    Cleanup(null, tempFilePath);
                }
            }

            var zipArNameIfBigger = Path.ChangeExtension(Path.GetFileName(fullFilePath), ".zip");
            return await ProcessAndSendFilesAsZip(url, new List<string> { fullFilePath }, zipArNameIfBigger);
        }

        private async Task<bool> ProcessAndSendFilesAsZip(string url, List<string> filesFullNames, string zipArName)
        {
            string tempDirectory = null;
            var zipFilePath = string.Empty;

            try
            {
                tempDirectory = await CopyFilesToTempDirectoryAsync(filesFullNames);

                if (!Directory.EnumerateFileSystemEntries(tempDirectory).Any())
                {
                    _logger?.Warn("No files were copied to the temporary directory. Aborting zip creation.");
                    return false;
                }

                zipFilePath = Path.Combine(Path.GetTempPath(), zipArName);

                if (!await CreateZipArchive(tempDirectory, zipFilePath))
                    return false;

                return await SendFile(url, zipFilePath);
            }
            catch (Exception e)
            {
                _logger?.Error(e);
                return false;
            }
            finally
            {
                Cleanup(tempDirectory, zipFilePath);
            }
        }

        private async Task<string> CopyFilesToTempDirectoryAsync(List<string> filesFullNames)
        {
            var tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDirectory);

            foreach (var sourceFilePath in filesFullNames)
            {
                var destinationPath = Path.Combine(tempDirectory, Path.GetFileName(sourceFilePath));
                await TryCopyFileWithRetriesAsync(sourceFilePath, destinationPath);
            }

            return tempDirectory;
        }

        private async Task<bool> TryCopyFileWithRetriesAsync(string sourcePath, string destinationPath)
        {
            const int maxAttempts = 5;
            int attempt = 1;

            while (attempt <= maxAttempts)
            {
                try
                {
                    // Open with ReadWrite sharing to allow copying files that are being written by the cash server
                    using (var sourceStream = File.Open(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var destStream = File.Create(destinationPath))
                    {
                        await sourceStream.CopyToAsync(destStream);
                    }
                    return true;
                }
                catch (IOException ex) when (attempt < maxAttempts)
                {
                    _logger?.Warn($"Attempt {attempt} to copy '{Path.GetFileName(sourcePath)}' failed: {ex.Message}. Retrying...");
                    await Task.Delay(500 * attempt);
                }
                catch (Exception ex)
                {
                    _logger?.Error($"Failed to copy '{Path.GetFileName(sourcePath)}' after {attempt} attempts. Error: {ex.Message}");
                    return false;
                }
                attempt++;
            }

            return false;
        }

        private List<List<string>> CreateFileBatches(List<string> files, long maxBatchSizeBytes)
        {
            var allBatches = new List<List<string>>();
            var currentBatch = new List<string>();
            long currentBatchSize = 0;
            foreach (var filePath in files)
            {
                var fileSize = new FileInfo(filePath).Length;

                if (currentBatchSize + fileSize > maxBatchSizeBytes && currentBatch.Any())
                {
                    allBatches.Add(currentBatch);
                    currentBatch = new List<string>();
                    currentBatchSize = 0;
                }

                currentBatch.Add(filePath);
                currentBatchSize += fileSize;
            }

            if (currentBatch.Any())
                allBatches.Add(currentBatch);

            return allBatches;
        }

        private async Task<bool> CreateZipArchive(string sourceDirectory, string zipFilePath)
        {
            var archiveCreated = false;
            var maxAttempts = 5;
            var attempt = 1;

            while (attempt <= maxAttempts)
            {
                try
                {
                    ZipFile.CreateFromDirectory(sourceDirectory, zipFilePath, CompressionLevel.Optimal, false);
                    archiveCreated = true;
                    break;
                }
                catch (IOException ex) when (attempt < maxAttempts)
                {
                    _logger?.Warn($"Archive attempt {attempt} failed: {ex.Message}");
                    File.Delete(zipFilePath);
                    await Task.Delay(500 * attempt);
                }

                attempt++;
            }

            if (!archiveCreated)
            {
                _logger?.Error("Failed to create archive after multiple attempts");
                return false;
            }

            return true;
        }

        private async Task<bool> SendFile(string url, string filePath)
        {
            try
            {
                await Task.Delay(500);

                using (var formData = new MultipartFormDataContent())
                using (var fileStream = File.OpenRead(filePath))
                {
                    var fileContent = new StreamContent(fileStream);
                    fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
                    formData.Add(fileContent, "file", Path.GetFileName(filePath));

                    var response = await _httpClient.PostAsync(url, formData);

                    if (response.IsSuccessStatusCode)
                        return true;
                    else
                    {
                        response.EnsureSuccessStatusCode();
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.Error("Failed to send file " + Path.GetFileName(filePath) + ": " + ex.Message);
                return false;
            }
        }

        private void Cleanup(string tempDirectory, string zipFilePath)
        {
            // Delete temp directory
            try
            {
                if (!string.IsNullOrWhiteSpace(tempDirectory) && Directory.Exists(tempDirectory))
                    Directory.Delete(tempDirectory, true);
            }
            catch (Exception ex)
            {
                _logger?.Warn("Failed to delete temp directory: " + ex.Message);
            }

            // Delete zip file
            try
            {
                if (!string.IsNullOrWhiteSpace(zipFilePath) && File.Exists(zipFilePath))
                    File.Delete(zipFilePath);
            }
            catch (Exception ex)
            {
                _logger?.Warn("Failed to delete zip file: " + ex.Message);
            }
        }

        private string ResolveFullFileName(string relativeFullFileName)
        {
            if (string.IsNullOrWhiteSpace(relativeFullFileName))
                throw new ArgumentException("File full name cannot be empty", nameof(relativeFullFileName));

            var fullFileName = ResolvePathName(relativeFullFileName);

            if (File.Exists(fullFileName))
                return fullFileName;

            throw new ArgumentException("File not available");
        }

        private string ResolveFullPath(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
                throw new ArgumentException("Path cannot be empty", nameof(relativePath));

            var fullPath = ResolvePathName(relativePath);

            if (Directory.Exists(fullPath))
                return fullPath;

            throw new ArgumentException("Directory not available");
        }

        private string ResolvePathName(string relativePath)
        {
            if (relativePath.Split('/', '\\').Any(segment => segment.Trim() == ".."))
                throw new ArgumentException("Path name not available");

            if (relativePath.StartsWith(_cashServerPath, StringComparison.OrdinalIgnoreCase))
            {
                // Map cashServer to the path where the cash server app is located
                return EnsureWithinBasePath(SettingsHelper.CashServerPath, relativePath.Replace(_cashServerPath, SettingsHelper.CashServerPath));
            }
            else if (relativePath.StartsWith(_pluginPath, StringComparison.OrdinalIgnoreCase))
            {
                // Map pluginPath to the path where the plugin is located
                return EnsureWithinBasePath(SettingsHelper.LocalPath, relativePath.Replace(_pluginPath, SettingsHelper.LocalPath));
            }

            throw new ArgumentException("Path name not available");
        }

        private static string EnsureWithinBasePath(string basePath, string mappedPath)
        {
            if (string.IsNullOrEmpty(basePath))
                return mappedPath;

            var baseFullPath = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(mappedPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            if (!fullPath.Equals(baseFullPath, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(baseFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Path name not available");

            return mappedPath;
        }

        private bool IsReadonly(string directoryPath)
        {
            // This directory is exclusively for this plugin, so it's not read-only
            if (directoryPath.StartsWith(_pluginPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // This directory is not only for this plugin, so it's read-only, except this plugin
            else if (directoryPath.StartsWith(_cashServerPath, StringComparison.OrdinalIgnoreCase))
            {
                if (directoryPath.StartsWith(_pluginConfigPath, StringComparison.OrdinalIgnoreCase) ||
                    directoryPath.StartsWith(_pluginEntitiesStoragePath, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                return true;
            }

            // Other directories are also read-only
            return true;
        }

        private string GetFormatedSize(long bytes)
        {
            string[] sizeSuffixes = { "B", "KB", "MB", "GB", "TB" };
            double len = bytes;
            int order = 0;

            while (len >= 1024 && order < sizeSuffixes.Length - 1)
            {
                order++;
                len /= 1024;
            }

            return len.ToString("0.##").Replace('.', ',') + " " + sizeSuffixes[order];
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
