using System.Collections.Generic;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// What aligning an energy level found: its optics and how each autofunction ended.
    /// </summary>
    public interface ISemMeaEnergyLevelNoExtDep
    {
        ISemMeaEnergyLevelSettingParameters SemMeaEnergyLevelOptics { get; }

        Dictionary<AutoFunctionInfo, AutofunctionResult> SemMeaAligningResults { get; }
    }
}
