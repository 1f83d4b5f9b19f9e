/*
 * Constant strings shared by the package: a solution persistence key and a donation link.
 */
using System;

namespace BrineRio.AutomaticVersions
    {
    internal static class Strings
        {
        public const String SolutionPersistenceKey = "AutomaticVersions";
        public const String DonateUrl = "http://donate.example/automaticversions";
        }
    }
