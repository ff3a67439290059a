/*
 * Groups string constants, one per value name, so every caller refers to each name through a
 * single shared definition instead of repeating the literal.
 */
using System;

namespace product
{
  public static class RegValues
  {
    public const string AppPathTag = "AppPath";
    public const string AppNameTag = "AppName";
    public const string ProductNameTag = "ProductName";
    public const string BuildInfoTag = "BUILD_INFO";
    public const string VersionTag = "Version";
    public const string StartUpTag = "startup";
    public const string SDKBuildTag = "Build";
    public const string InstallerLangTag = "LangID";
    public const string SyncModeTag = "SyncDisplayMode";
    public const string CurrentModeTag = "CurrentMode";
  }

}
