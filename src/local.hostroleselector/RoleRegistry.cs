/*
 * Keeps roles by id and tracks which one is active, calling the old role's apply(false) before the
 * new role's apply(true). The reserved id "none" means no role and is never stored. Entries
 * returns a sorted snapshot that the menu indexes by row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HostRoleSeries
{
    public sealed class RoleEntry
    {
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        internal int Order { get; }
        internal Func<bool> Available { get; }
        internal Action<bool> Apply { get; }
        public bool IsAvailable => Available();
        public RoleEntry(string id, string name, string description, int order, Func<bool> available, Action<bool> apply) { Id = id; Name = name; Description = description; Order = order; Available = available; Apply = apply; }
    }
    public sealed class RoleRegistry
    {
        public const string None = "none";
        private readonly Dictionary<string, RoleEntry> entries = new Dictionary<string, RoleEntry>();
        public string ActiveId { get; private set; } = None;
        /// <summary>
        /// Builds a new array on each call; equal Order values are ordered by ordinal Id.
        /// </summary>
        public RoleEntry[] Entries => entries.Values.OrderBy(r => r.Order).ThenBy(r => r.Id, StringComparer.Ordinal).ToArray();

        public void Register(RoleEntry entry)
        {
            if (entry == null || string.IsNullOrWhiteSpace(entry.Id) || entry.Id == None || entries.ContainsKey(entry.Id)) throw new ArgumentException("Duplicate or invalid role registration.");
            entries.Add(entry.Id, entry);
        }
        public bool Select(string id)
        {
            // Selecting the current id is a no-op and does not recheck availability.
            if (id == ActiveId) return true;
            RoleEntry requested = null;
            if (id != None && (!entries.TryGetValue(id, out requested) || !requested.IsAvailable)) return false;
            string oldId = ActiveId;
            // ActiveId is cleared before apply(false) so a throwing deactivation leaves no role
            // marked active.
            ActiveId = None;
            if (entries.TryGetValue(oldId, out RoleEntry old)) old.Apply(false);
            if (requested == null) return true;
            // ActiveId is set before apply(true) so the callback already sees its role as
            // selected; on failure it is rolled back, apply(false) runs, and the error is
            // rethrown.
            try { ActiveId = id; requested.Apply(true); }
            catch { ActiveId = None; requested.Apply(false); throw; }
            return true;
        }
        public void Remove(string id) { if (ActiveId == id) Select(None); entries.Remove(id); }
        public string Initial(string preferred)
        {
            if (preferred == None) return None;
            // A stored id that is registered but unavailable yields none rather than falling back
            // to another role.
            if (preferred != null && entries.TryGetValue(preferred, out RoleEntry role)) return role.IsAvailable ? preferred : None;
            return Entries.FirstOrDefault(e => e.IsAvailable)?.Id ?? None;
        }
        public void Validate() { if (entries.TryGetValue(ActiveId, out RoleEntry role) && !role.IsAvailable) Select(None); }
    }
}
