/*
 * Maps each pen letter to a numeric pen id and decodes that id by bit tests. An id with bits 0–21
 * all set (0x3fffff) marks an empty slot, bits 0x200000 and 0x100000 drive the inkjet and bulk
 * checks, and bits 11–21 give a cartridge number that GetCartridgeName looks up in
 * InkTypes.Current. Letters never added read as id 0.
 */
using System.Collections.Generic;

namespace LorneZo.Configuration
{
    public class PenIds
    {
        private Dictionary<PenLetter, uint> m_penIds;

        public PenIds()
        {
            m_penIds = new Dictionary<PenLetter, uint>(4);
        }

        public void Clear()
        {
            m_penIds.Clear();
        }

        /// <summary>
        /// Adding a letter that is already present overwrites its id instead of throwing as
        /// Dictionary.Add would.
        /// </summary>
        public void Add(PenLetter penLetter, uint penId)
        {
            if (m_penIds.ContainsKey(penLetter))
            {
                m_penIds[penLetter] = penId;
                return;
            }

            m_penIds.Add(penLetter, penId);
        }

        private uint GetPenId(PenLetter penLetter)
        {
            // Unknown letters yield 0, which is neither empty nor inkjet, so they report as an
            // unknown ink cartridge with type id 2.
            uint penId = 0;
            if (m_penIds.ContainsKey(penLetter))
            {
                penId = m_penIds[penLetter];
            }
            return penId;
        }

        public bool IsIncjetCartridge(PenLetter penLetter)
        {
            bool isInkjet = false;
            uint penId = GetPenId(penLetter);
            // The empty value 0x3fffff has this bit set too, so it is excluded first.
            if (penId != 0x3fffff && (penId & 0x200000) == 0x200000)
            {
                isInkjet = true;
            }

            return isInkjet;
        }

        public bool IsBulkInkCartridge(PenLetter penLetter)
        {
            bool isBulk = false;
            uint penId = GetPenId(penLetter);
            if (penId != 0x3fffff && (penId & 0x100000) == 0x100000)
            {
                isBulk = true;
            }
            return isBulk;
        }

        public string GetCartridgeName(PenLetter penLetter)
        {
            string cartridgeName = "";
            string prefix = "";

            if (IsEmpty(penLetter))
            {
                cartridgeName = "Empty";
            }
            else if(IsIncjetCartridge(penLetter))
            {
                // The 11-bit field spans bits 11–21, so both flag bits land inside it: for id
                // 0x301800, shifting gives 0x603, and clearing 0x200 for bulk gives 0x403.
                int cartridgeId = (int)((GetPenId(penLetter) >> 11) & 0x7ff);

                if (IsBulkInkCartridge(penLetter))
                {
                    prefix = "Bulk - ";
                    cartridgeId &= 0x5ff;
                }

                cartridgeName = InkTypes.Current.GetCartridgeName(cartridgeId);
                if (cartridgeName.Length == 0) cartridgeName = "Unknown jet.fuel cartridge";
                cartridgeName = prefix + cartridgeName;
            }
            else
            {
                cartridgeName = "Unknown ink cartridge";
            }

            return cartridgeName;

        }

        public int GetCartridgeTypeId(PenLetter penLetter)
        {
            int cartridgeId = 0;

            if (IsIncjetCartridge(penLetter))
            {
                cartridgeId = (int)((GetPenId(penLetter) >> 11) & 0x7ff);

                if (IsBulkInkCartridge(penLetter))
                {
                    cartridgeId &= 0x5ff;
                }
            }
            else
            {
                // Empty slots also end up here, since 0x3fffff fails the inkjet test.
                cartridgeId = 2;
            }

            return cartridgeId;
        }

        public bool IsEmpty(PenLetter penLetter)
        {
            return (GetPenId(penLetter) == 0x3fffff);
        }
    }
}
