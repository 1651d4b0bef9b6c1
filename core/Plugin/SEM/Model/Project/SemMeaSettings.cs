/*
 * Keeps a tile set's list of energy levels beside a list of use flags of the same length and in
 * the same order. NumberOfEnergyLevels grows or shrinks both lists from the end. When a starting
 * energy and a material are set, PlaceLevels gives each level a depth and a landing energy.
 * Changing StartingEnergy, Material or OpticalSpacing places the levels again. Switching to
 * another tile layer keeps a snapshot of the custom levels in memory. Switching back to custom
 * rebuilds both lists from that snapshot, with every level marked as used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Rendario.Types;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The energy levels of a tile set. A level that changes raises EnergyLevels and UsedEnergyLevels. With a
    /// starting energy set, the levels lie OpticalSpacing apart below the starting depth in the material, and each
    /// takes the landing energy of its depth.
    /// </summary>
    public class SemMeaSettings : BindableBase, ISemMeaSettingsCheckable
    {
        /// <summary>
        /// Snapshot of the custom levels. Null when there is nothing to restore.
        /// </summary>
        private List<ISemMeaEnergyLevel> memory;

        public SemMeaSettings()
        {
            ReferenceNumberOfFrames = 1;
            NumberOfFramesString = "1";
            UseNumberOfFrames = true;
            IsCustom = true;
            // -1 keeps ReferenceEnergyLevel null until an index is chosen.
            ReferenceEnergyIndex = -1;
            Material = Material.Resin;
        }

        public int ReferenceNumberOfFrames { get => Get<int>(); set => Set(value); }

        public IList<ISemMeaEnergyLevel> EnergyLevels { get; } = new List<ISemMeaEnergyLevel>();

        /// <summary>
        /// Entry i is the use flag of EnergyLevels[i]. Both lists change only together.
        /// </summary>
        public IList<bool> UsedEnergyPositions { get; } = new List<bool>();

        public int NumberOfEnergyLevels
        {
            get => EnergyLevels.Count;
            set
            {
                if (value == EnergyLevels.Count)
                {
                    return;
                }
                // Removes from the end of both lists, so the flags stay paired with their levels.
                while (EnergyLevels.Count > value)
                {
                    EnergyLevels.RemoveAt(EnergyLevels.Count - 1);
                    UsedEnergyPositions.RemoveAt(UsedEnergyPositions.Count - 1);
                }
                while (EnergyLevels.Count < value)
                {
                    // Add also subscribes to the new level and marks it as used.
                    Add(new SemMeaEnergyLevel());
                }
                // Placing the levels again gives new levels a depth and a voltage, and re-spaces
                // the rest.
                PlaceLevels();
                OnPropertyChanged();
                OnPropertyChanged(nameof(EnergyLevels));
                RaiseUsed();
            }
        }

        public int ReferenceEnergyIndex { get => Get<int>(); set => Set(value); }

        /// <summary>
        /// Any index outside the list, including the -1 set at construction, gives null.
        /// </summary>
        public ISemMeaEnergyLevel ReferenceEnergyLevel => ReferenceEnergyIndex >= 0 && ReferenceEnergyIndex < EnergyLevels.Count ? EnergyLevels[ReferenceEnergyIndex] : null;

        /// <summary>
        /// Filters by position: the level at i is kept when flag i is true.
        /// </summary>
        public IEnumerable<ISemMeaEnergyLevel> UsedEnergyLevels => EnergyLevels.Where((level, i) => UsedEnergyPositions[i]);

        public int NumberOfUsedEnergyLevels => UsedEnergyLevels.Count();

        /// <summary>
        /// An index outside the list throws from the List indexer. Nothing is raised when the flag
        /// is already equal to used.
        /// </summary>
        public void SetMeaEnergyUseFlag(int index, bool used)
        {
            if (UsedEnergyPositions[index] != used)
            {
                UsedEnergyPositions[index] = used;
                RaiseUsed();
            }
        }

        public double StartingEnergy
        {
            get => Get<double>();
            set
            {
                if (Set(value))
                {
                    PlaceLevels();
                }
            }
        }

        public Material Material
        {
            get => Get<Material>();
            set
            {
                if (Set(value))
                {
                    PlaceLevels();
                }
            }
        }

        public double OpticalSpacing
        {
            get => Get<double>();
            set
            {
                if (Set(value))
                {
                    PlaceLevels();
                }
            }
        }

        public bool IsCustom { get => Get<bool>(); private set => Set(value); }

        public Guid ReferencedTileLayerGuid { get => Get<Guid>(); private set => Set(value); }

        public bool ApplyAlignments { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// The snapshot is taken only while still custom, so moving from one other layer to a
        /// second one keeps the first snapshot.
        /// </summary>
        public void SwitchMeaSettingsToUseOtherTileLayer(Guid tileLayerGuid)
        {
            if (IsCustom)
            {
                memory = EnergyLevels.ToList();
            }
            ReferencedTileLayerGuid = tileLayerGuid;
            IsCustom = false;
        }

        public void SwitchMeaSettingsToCustom()
        {
            // Without a snapshot, the current levels stay as they are.
            if (memory != null)
            {
                EnergyLevels.Clear();
                UsedEnergyPositions.Clear();
                // Every restored level goes through Add again and is marked as used, so the
                // earlier flags are not restored.
                memory.ForEach(Add);
                memory = null;
                OnPropertyChanged(nameof(NumberOfEnergyLevels));
                OnPropertyChanged(nameof(EnergyLevels));
                RaiseUsed();
            }
            ReferencedTileLayerGuid = Guid.Empty;
            IsCustom = true;
        }

        /// <summary>Takes the other's levels with their voltage, current, frames, depth and use, and its reference.</summary>
        public void CopyFrom(ISemMeaSettingsCheckable source)
        {
            // The size is set first so that the indexing in the loop below finds levels. Setting
            // OpticalSpacing and StartingEnergy may place the levels again. The loop runs after
            // them, so the source's voltages and depths are the ones that remain.
            NumberOfEnergyLevels = source.NumberOfEnergyLevels;
            OpticalSpacing = source.OpticalSpacing;
            StartingEnergy = source.StartingEnergy;
            ReferenceNumberOfFrames = source.ReferenceNumberOfFrames;
            for (var i = 0; i < source.NumberOfEnergyLevels; i++)
            {
                var (level, from) = (EnergyLevels[i], source.EnergyLevels[i]);
                (level.BeamHighVoltage, level.BeamCurrent, level.NumberOfFrames, level.Depth) = (from.BeamHighVoltage, from.BeamCurrent, from.NumberOfFrames, from.Depth);
                SetMeaEnergyUseFlag(i, source.UsedEnergyPositions[i]);
            }
            // Set last, once the list has its final length.
            ReferenceEnergyIndex = source.ReferenceEnergyIndex;
        }

        public void ClearMemory()
        {
            // The next SwitchMeaSettingsToCustom then keeps the current levels.
            memory = null;
        }

        public bool SomeOpticalSettingHasValues()
        {
            return EnergyLevels.Any(level => !level.SemMeaEnergyLevelOptics.IsDefault);
        }

        public void PropagateBeamCurrentToEnergyStack(double beamCurrent)
        {
            foreach (var level in EnergyLevels)
            {
                // The value is taken as amperes and goes to every level, used or not.
                level.BeamCurrent = new Ampere(beamCurrent, AmpereUnit.Ampere);
            }
        }

        public string NumberOfFramesString { get => Get<string>(); set => Set(value); }

        public bool UseNumberOfFrames { get => Get<bool>(); set => Set(value); }

        private void Add(ISemMeaEnergyLevel level)
        {
            // Any property change on a level raises EnergyLevels and UsedEnergyLevels.
            level.PropertyChanged += (sender, e) =>
            {
                OnPropertyChanged(nameof(EnergyLevels));
                OnPropertyChanged(nameof(UsedEnergyLevels));
            };
            EnergyLevels.Add(level);
            UsedEnergyPositions.Add(true);
        }

        private void PlaceLevels()
        {
            // With no starting energy or no material, depths and voltages are left alone.
            if (StartingEnergy <= 0 || Material == null)
            {
                return;
            }
            var startingDepth = Material.GetDepth(StartingEnergy);
            for (var i = 0; i < EnergyLevels.Count; i++)
            {
                // OpticalSpacing is scaled by 1e9 to nanometres. For example, a spacing of 50e-9
                // puts level 2 at the starting depth plus 100 nm.
                var depth = startingDepth + i * OpticalSpacing * 1e9;
                EnergyLevels[i].Depth = new Length(depth, LinearUnit.Nanometers);
                // The landing energy for that depth, rounded to whole volts.
                EnergyLevels[i].BeamHighVoltage = new Volt(Math.Round(Material.GetLandingEnergy(depth)), VoltUnit.Volts);
            }
        }

        private void RaiseUsed()
        {
            OnPropertyChanged(nameof(UsedEnergyPositions));
            OnPropertyChanged(nameof(UsedEnergyLevels));
            OnPropertyChanged(nameof(NumberOfUsedEnergyLevels));
        }
    }
}
