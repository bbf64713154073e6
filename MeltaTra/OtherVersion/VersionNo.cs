/*
 * Holds compile-time string constants for the product's identity and a GUID string for each
 * component, kept in one internal class so code in the assembly can use a single shared value.
 */
using System;

/// <summary>
/// The members are const, so their values are built into referencing code at compile time; an edit
/// takes effect there only after that code is rebuilt.
/// </summary>
internal class VersionNo
{
    internal const String Company = "MeltaTra Ltd";
    internal const String Product = "MeltaTra";
    internal const String Copyright = "Copyright (C) 2016 MeltaTra Ltd";
    /// <summary>
    /// ProductVersion and FileVersion are separate constants, so each must be edited on its own.
    /// </summary>
    internal const String ProductVersion = "2016.1.0.4011";
    internal const String FileVersion = "2016.1.0.4011";


    /// <summary>
    /// Inside VersionNo, the name Guid means this nested class, so System.Guid must be written with
    /// its full name there.
    /// </summary>
    internal class Guid
    {
        /// <summary>
        /// Each GUID is kept as a string rather than a System.Guid because only strings and
        /// primitive values can be const.
        /// </summary>
        internal const String Client = "a8388876-8fb6-438f-9a60-b5ebe793409a";
        internal const String Server = "edf32e40-d8ff-4e9d-aa4c-716b0fa53ea2";
        internal const String UI = "073bc63d-fcdc-4e64-81c2-0ccf1318043d";
        internal const String VisualStudio = "9cf7adb2-9326-4a21-96f8-708d015b3c86";
        internal const String PluginEmail = "108bafcd-9fab-4059-a0f0-fdd61fff58d1";
        internal const String PluginFTP = "e4d9c31c-2c9a-4402-a294-2d45384435f9";
        internal const String PluginGemini = "c6d78bc1-6177-4a90-b2c6-0e931f281d2e";
        internal const String PluginJira = "f58cb1b2-cc58-4eaf-b14f-becd3557882e";
        internal const String PluginShadowFolder = "0d370372-66ee-4d6b-a0aa-c305417ba204";
        internal const String FTPClient = "dd59e85a-ab2d-44c8-868b-61942e279122";
        internal const String FTPServer = "9f74549f-096e-40f1-b58f-71f313c12527";
        internal const String OnTimeClient = "af3c670e-411f-4ee5-82a6-f6863aa79f0d";
        internal const String OnTimeServer = "e844b803-4cd8-42f0-8d0a-120ea84b37da";
    }

};
