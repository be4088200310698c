using Data.Abstractions;
using System;

namespace Data.DTOs
{
    public class UpdateInstanceRequestData : IConsoleAppMessageData
    {
        public string RepoUrl { get; set; }
        public Version Version { get; set; }
        public string LocalPath { get; set; }
    }
}
