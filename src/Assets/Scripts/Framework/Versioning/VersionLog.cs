/*
 * Holds the list of installed app versions, each with its version string and installation time,
 * persisted as JSON.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.MergeKingdom
{
    public class Version
    {
        public string version { get; set; }
        public DateTime dateInstalled { get; set; }
               
    } 
    
    public class VersionLog
    {

        public List<Version> appVersions = new List<Version>();
    }


}
