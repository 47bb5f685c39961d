using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    /// Klasse welche die Bedeutung der Variablenwerte liefert (z.B. Temperatur, Wasservolumen, StorageNumber), sowie die physikalische Einheit dazu.
    /// </summary>
    public class VifMappingItem
    {
        /// <summary>
        /// The overloads differ only in which of unit, specific value type, storage-number mode and
        /// medium-id flag they take. Anything not passed falls back to Unit.None,
        /// SpecificValueType.None, StorageNumberMatchingMode.None or false.
        /// </summary>
        private readonly bool updateMediumId;
        private readonly SpecificValueType specificValueType;
        private readonly StorageNumberMatchingMode storageNumberMatchingMode;
        /// <summary>
        /// Bit position of the lowest set bit of VifMask, used to shift the masked exponent down.
        /// It stays 0 when there is no mask.
        /// </summary>
        private int vifMaskOffset;

        public VifMappingItem(ObisId obisId, Unit unit, uint vifValue, uint vifMask, int scalerBase)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;

            updateMediumId = false;
            specificValueType = SpecificValueType.None;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

            // VifMask must be assigned before this call, because SetVifMaskOffset scans the
            // property rather than its argument. With the order reversed, a nonzero argument
            // against a still-zero property would loop forever.
            SetVifMaskOffset(VifMask);
        }

        public VifMappingItem(ObisId obisId, Unit unit, StorageNumberMatchingMode storageNumberMatchingMode, uint vifValue, uint vifMask, int scalerBase)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;

            updateMediumId = false;
            specificValueType = SpecificValueType.None;
            this.storageNumberMatchingMode = storageNumberMatchingMode;

            SetVifMaskOffset(VifMask);
        }


        /// <summary>
        /// Constructors without a mask leave VifMask and ScalerBase at 0 and skip SetVifMaskOffset,
        /// so GetScaler always returns 0 for these items.
        /// </summary>
        public VifMappingItem(ObisId obisId, Unit unit, uint vifValue)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = 0;
            ScalerBase = 0;

            updateMediumId = false;
            specificValueType = SpecificValueType.None;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;
        }

        /// <summary>
        /// Items built from a SpecificValueType carry no physical unit; Unit is always Unit.None.
        /// </summary>
        public VifMappingItem(ObisId obisId, SpecificValueType specificValueType, uint vifValue, uint vifMask, int scalerBase)
        {
            Unit = Unit.None;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;

            updateMediumId = false;
            this.specificValueType = specificValueType;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

            SetVifMaskOffset(VifMask);
        }

        /// <summary>
        /// Konstruktor zur direkten Auswertung von VIFs. Es kann kein VifMask angegeben werden.
        /// </summary>
        /// <param name="vifValue">Fester Vif Wert</param>
        /// <param name="obisId">ObisId der dem Vif Wert zugeordnet ist</param>
        public VifMappingItem(ObisId obisId, SpecificValueType specificValueType, uint vifValue)
        {
            Unit = Unit.None;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = 0;
            ScalerBase = 0;

            updateMediumId = false;
            this.specificValueType = specificValueType;
            this.storageNumberMatchingMode = StorageNumberMatchingMode.None;
        }

        public VifMappingItem(ObisId obisId, Unit unit, uint vifValue, uint vifMask, int scalerBase, bool updateMediumId)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;

            this.updateMediumId = updateMediumId;
            specificValueType = SpecificValueType.None;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

            SetVifMaskOffset(VifMask);
        }

        /// <summary>
        /// Konstruktor zur direkten Auswertung von VIFs. Es kann kein VifMask angegeben werden.
        /// </summary>
        /// <param name="vifValue">Fester Vif Wert</param>
        /// <param name="obisId">ObisId der dem Vif Wert zugeordnet ist</param>
        public VifMappingItem(ObisId obisId, SpecificValueType specificValueType, StorageNumberMatchingMode storageNumberMatchingMode, uint vifValue, bool updateMediumId)
        {
            Unit = Unit.None;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = 0;
            ScalerBase = 0;

            this.updateMediumId = updateMediumId;
            this.specificValueType = specificValueType;
            this.storageNumberMatchingMode = storageNumberMatchingMode;
        }

        public VifMappingItem(ObisId obisId, SpecificValueType specificValueType, uint vifValue, uint vifMask, int scalerBase, bool updateMediumId)
        {
            Unit = Unit.None;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;

            this.updateMediumId = updateMediumId;
            this.specificValueType = specificValueType;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

            SetVifMaskOffset(VifMask);
        }

        /// <summary>
        /// Konstruktor zur direkten Auswertung von VIFs. Es kann kein VifMask angegeben werden.
        /// </summary>
        /// <param name="vifValue">Fester Vif Wert</param>
        /// <param name="obisId">ObisId der dem Vif Wert zugeordnet ist</param>
        public VifMappingItem(ObisId obisId, Unit unit, uint vifValue, bool updateMediumId)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = 0;
            ScalerBase = 0;

            this.updateMediumId = updateMediumId;
            specificValueType = SpecificValueType.None;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;
        }

        /// <summary>
        /// Legt fest, wie die Speichernummer bei diesem Wert abgeglichen wird.
        /// </summary>
        public StorageNumberMatchingMode StorageNumberMatchingMode
        {
            get { return storageNumberMatchingMode; }
        }

        /// <summary>
        /// Legt fest ob bei diesem Wert auch der MediumID gesetzt werden soll. DieMedium ID wird dann für alle nachfolgenden VIF Werte verwendet
        /// (Speicher Nummer, Tarif etc.)
        /// </summary>
        public bool UpdateMediumId
        {
            get { return updateMediumId; }
        }

        /// <summary>
        /// Legt fest ob es sich um einen zusätzlich zu interpretierenden Wert handelt.
        /// </summary>
        public SpecificValueType SpecificValueType
        {
            get { return specificValueType; }
        }

        /// <summary>
        /// Physikalische Einheit, sofern der VIF eine relevante Messung enthält.
        /// </summary>
        public Unit Unit { get; private set; }

        /// <summary>
        /// Scaler Basis Konstante z.B. 10^-3 für Energieangaben kWh oder MWh
        /// </summary>
        public int ScalerBase { get; private set; }

        /// <summary>
        /// Wert für VIF
        /// </summary>
        public uint VifValue { get; private set; }

        /// <summary>
        /// Maske für den Scaler Exponenten
        /// </summary>
        public uint VifMask { get; private set; }

        /// <summary>
        /// Entsprechendes OBIS-Feld
        /// </summary>
        public ObisId ObisId { get; private set; }

        /// <summary>
        /// Ermittelt den Scaler Wert auf Basis einer VIF
        /// </summary>
        /// <param name="vif">VIF</param>
        /// <returns>Scaler als int Wert</returns>
        public int GetScaler(uint vif)
        {
            // Without a mask the scaler is 0, not ScalerBase.
            if (VifMask == 0)
            {
                return 0;
            }

            // Example: mask 0x07, ScalerBase -6 and vif 0x13 give exponent 3 and scaler -3. With
            // mask 0x18 the offset is 3, and vif 0x10 gives exponent 2.
            var vifMappingItemValue = vif & VifMask;
            var exponent = (int)(vifMappingItemValue >> vifMaskOffset);
            return ScalerBase + exponent;
        }

        private void SetVifMaskOffset(uint vifMask)
        {
            vifMaskOffset = 0;
            if (vifMask == 0)
            {
                return;
            }

            // A nonzero mask has a set bit within 32 positions, so the loop ends. The long
            // arithmetic lets the test reach bit 31 of the uint mask.
            while (((long)VifMask & (1L << vifMaskOffset)) == 0)
            {
                vifMaskOffset++;
            }
        }
    }
}
