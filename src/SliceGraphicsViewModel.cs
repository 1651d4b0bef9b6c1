/*
 * Turns a physical slice thickness and a set of optical slice positions into two position lists
 * for drawing. The primary list holds multiples of the physical thickness, and the secondary list
 * copies the optical positions. Changing the optical positions rebuilds both lists, while changing
 * the thickness rebuilds only the primary one.
 */
using Plugin.SEM.Infrastructure.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class SliceGraphicsViewModel : BindableBase
    {
        public List<double> PrimarySlicesList
        {
            get => Get();
            private set => Set(value);
        }

        public List<double> SecondarySlicesList
        {
            get => Get();
            private set => Set(value);
        }
            
        public double TickStepSize
        {
            get => Get();
            set => Set(value);
        }

        public IEnumerable<double> OpticalSlicePositions
        {
            get => Get();
            set
            {
                if (Set(value))
                {
                    UpdatePrimarySliceList();
                    UpdateSecondarySliceList();
                }
            }
        }

        public double PhysicalSliceThickness
        {
            get => Get();
            set
            {
                if (Set(value))
                {
                    UpdatePrimarySliceList();
                }
            }
        }


        public SliceGraphicsViewModel()
        {
            PrimarySlicesList = new List<double>();
            SecondarySlicesList = new List<double>();
            OpticalSlicePositions = new List<double>();
        }

        /// <summary>
        /// Covers the deepest optical position plus one more physical slice. With a maximum of 230
        /// and a thickness of 50, the division truncates to 4, so numSlice is 5, giving 50, 100,
        /// 150, 200 and 250. With no optical positions, a single slice at the thickness is
        /// produced.
        /// </summary>
        private void UpdatePrimarySliceList()
        {
            var tempList = new List<double>();
            int numSlice = 1;
            if (OpticalSlicePositions.Any())
            {
                numSlice += (int)(OpticalSlicePositions.Max() / PhysicalSliceThickness);
            }
            for (int i = 1; i <= numSlice; ++i)
            {
                tempList.Add(i * PhysicalSliceThickness);
            }
            
            PrimarySlicesList = tempList;
        }

        private void UpdateSecondarySliceList()
        {
            var tempList = new List<double>();
            foreach (var pos in OpticalSlicePositions)
            {
                tempList.Add(pos);
            }

            SecondarySlicesList = tempList;
        }
    }
}
