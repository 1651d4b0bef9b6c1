/*
 * Keeps column presets keyed by name; XML serialization skips the dictionary and reads and writes
 * the presets through the Items array instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability
{
    /// <summary>
    /// Column presets by their names; written as XML through Items.
    /// </summary>
    public class PresetsGroup
    {
        [XmlIgnore]
        public Dictionary<string, ColumnPreset> Presets { get; } = new Dictionary<string, ColumnPreset>();

        public ColumnPreset[] Items
        {
            get => Presets.Values.ToArray();
            // Each element goes through AddOrModifyPreset, so a later preset whose name is already
            // present replaces the earlier one.
            set => Array.ForEach(value, AddOrModifyPreset);
        }

        public void AddOrModifyPreset(ColumnPreset preset)
        {
            // A null Name throws here, because a Dictionary key cannot be null.
            Presets[preset.Name] = preset;
        }

        public ColumnPreset SelectFirst(Func<ColumnPreset, bool> predicate)
        {
            return Presets.Values.FirstOrDefault(predicate);
        }
    }
}
