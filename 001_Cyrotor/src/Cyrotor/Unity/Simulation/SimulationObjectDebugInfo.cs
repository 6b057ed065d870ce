/*
 * Keeps two bit sets with one bit per property index, holding the modifier and content display
 * flags of each property, beside four plain display flags. Bits are stored least significant
 * first, so index i lives in byte i / 8 at bit i % 8. AddProperty and RemovePropertyAt shift the
 * bits so each flag stays with its property when the object's property list gains or loses an
 * entry before the end.
 */
using System;
using System.Linq;
using Cyrotor.Unity.Simulation.Advanced;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// Contains the debug informations for a <see cref="SimulationObject"/>.
    /// </summary>
    /// <remarks>
    /// <see cref="SimulationObject"/> exposes an instance of this class to its dependent subsystems.
    /// </remarks>
    public class SimulationObjectDebugInfo
    {
        private SimulationObject simulationObject;
        private byte[] displayPropertyModifiers;
        private byte[] displayPropertyContent;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationObjectDebugInfo"/> class.
        /// </summary>
        /// <param name="simulationObject">The <see cref="SimulationObject"/>.</param>
        public SimulationObjectDebugInfo(SimulationObject simulationObject)
        {
            this.simulationObject = simulationObject;
            // For example 10 properties give 10 / 8 + 1 = 2 bytes, room for 16 flags.
            int length = simulationObject.Properties.Count / 8 + 1; // a little extra is certainly a good idea
            displayPropertyModifiers = new byte[length];
            displayPropertyContent = new byte[length];
        }

        public bool DisplayDependencies { get; set; }
        public bool DisplayContent { get; set; }
        public bool DisplayChildren { get; set; }
        public bool DisplayProperties { get; set; }
        public bool DisplayPropertyModifier(int propertyIndex) { return GetBit(propertyIndex, displayPropertyModifiers); }
        public bool DisplayPropertyContent(int propertyIndex) { return GetBit(propertyIndex, displayPropertyContent); }
        public void SetPropertyModifier(int propertyIndex, bool value) { SetBit(propertyIndex, value, displayPropertyModifiers); }
        public void SetPropertyContent(int propertyIndex, bool value) { SetBit(propertyIndex, value, displayPropertyContent); }

        internal void AddProperty(int propertyIndex)
        {
            // Both arrays grow by one byte once the property count reaches the bit capacity, e.g.
            // 16 properties with 2 bytes grow them to 3.
            if (simulationObject.Properties.Count >= displayPropertyModifiers.Length * 8)
            {
                Array.Resize(ref displayPropertyModifiers, displayPropertyModifiers.Length + 1);
                Array.Resize(ref displayPropertyContent, displayPropertyContent.Length + 1);
            }
            // An index equal to the property count needs no shift; any other index opens a slot by
            // moving the bits at and above it up one place.
            if (propertyIndex != simulationObject.Properties.Count)
            {
                Algo(propertyIndex, ref displayPropertyModifiers);
                Algo(propertyIndex, ref displayPropertyContent);
            }
        }
        internal void RemovePropertyAt(int propertyIndex) 
        {
            // Moves every bit above propertyIndex down one place and clears the last bit, e.g.
            // removing index 3 moves bit 4 to 3, bit 5 to 4 and so on.
            for (int i = propertyIndex; i < displayPropertyContent.Length * 8; i++)
            {
                if ((i + 1) < displayPropertyContent.Length * 8)
                {
                    SetBit(i, GetBit(i + 1, displayPropertyContent), displayPropertyContent);
                    SetBit(i, GetBit(i + 1, displayPropertyModifiers), displayPropertyModifiers);
                }
                else
                {
                    SetBit(i, false, displayPropertyContent);
                    SetBit(i, false, displayPropertyModifiers);
                }
            }
        }

        /// <summary>
        /// Shifts every bit from propertyIndex upward by one place across the array, leaving bit
        /// propertyIndex cleared; the top bit of the last byte is dropped.
        /// </summary>
        private void Algo(int propertyIndex, ref byte[] array)
        {
            byte mask = 128; // 1 0 0 0 | 0 0 0 0
            int q = propertyIndex / 8;
            int r = propertyIndex % 8;

            // Saves the byte's top bit before the shift so it can be carried into bit 0 of the
            // next byte.
            byte previoustop = (byte)(array[q] & mask);

            // With r = 2, 255 << 2 cut to a byte is 252, selecting bits 2 to 7 for the shift while
            // bits 0 and 1 stay put.
            byte tempMask = (byte)(255 << r);
            byte temp = (byte)(array[q] & tempMask);
            temp = (byte)(temp << 1);

            // Bits below r are kept and the shifted bits are merged back; bit r itself becomes 0
            // because nothing below r was shifted in.
            array[q] = (byte)((array[q] & ~tempMask) | temp);
            byte top = 0;
            q++;
            for (; q < array.Length; q++)
            {
                top = (byte)(array[q] & mask);
                array[q] = (byte)(array[q] << 1);
                if (previoustop > 0)
                {
                    // The left shift cleared bit 0, so adding 1 sets it to the bit carried out of
                    // the previous byte.
                    array[q] += 1;
                }
                previoustop = top;
            }
        }

        /// <summary>
        /// Reads bit r of byte q, e.g. index 10 is byte 1, bit 2; an index at or past Length * 8
        /// throws IndexOutOfRangeException.
        /// </summary>
        private bool GetBit(int propertyIndex, byte[] array)
        {
            int q = propertyIndex / 8;
            int r = propertyIndex % 8;
            byte value = array[q];
            return ((value & (1 << r)) > 0);
        }

        /// <summary>
        /// Sets or clears the single bit for propertyIndex, leaving the other bits of that byte
        /// unchanged.
        /// </summary>
        private void SetBit(int propertyIndex, bool value, byte[] array) 
        {
            int q = propertyIndex / 8;
            int r = propertyIndex % 8;
            byte temp = array[q];
            if (value)
            {
                array[q] = (byte)(temp | (1 << r));
            }
            else
            {
                array[q] = (byte)(temp & ~(1 << r));
            }
        }
    }
}
