// Stand-in for Awesome Technologies' vegetation system (not the product): the vegetation system keeps its list of vegetation packages as the game edits it; no vegetation is spawned or drawn.
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeTechnologies.VegetationSystem
{
    /// <summary>A vegetation package asset: which plants and trees the system places.</summary>
    public class VegetationPackagePro : Object
    {
    }

    /// <summary>The vegetation system of the main scene.</summary>
    public class VegetationSystemPro : MonoBehaviour
    {
        /// <summary>The packages in use; the game edits this list in place and then refreshes.</summary>
        public List<VegetationPackagePro> VegetationPackageProList = new List<VegetationPackagePro>();

        /// <summary>Applies a changed package list. Nothing is placed, so there is nothing to rebuild.</summary>
        public void RefreshVegetationSystem()
        {
        }
    }
}
