/*
 * Plain field-only records for update work: a job holds identifiers, paths, state and a list of
 * per-file before and after values.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Security.Principal;

namespace Welnolio
{
    public sealed class UpdateFile { public string name, before, after; }
    public sealed class UpdateJob
    {
        public string id, target, userRoot, version, state, error, hostHash;
        public int parentPid;
        public long parentStart;
        public bool owner;
        /// <summary>
        /// Initialized so callers can add entries without a null check.
        /// </summary>
        public List<UpdateFile> files = new List<UpdateFile>();
    }
    public sealed class UpdateWorker { public int pid; public long start; }
}
