/*
 * Turns an OBIS id into a German human-readable label, or an empty string when no label applies.
 * ToText tries its rules in a fixed order, and the first match wins: exact matches on the full
 * numeric value, then the device id rule for C and D both zero, then matches on only the low 32
 * bits of the value, and finally a dispatch on the medium. Electricity labels are built from
 * separate measurand, measurement mode and tariff lookups. Gas and heat look up a combined C and D
 * key and may add a pre-value suffix taken from F.
 */
namespace SOLSALIA.Metering.Obis
{
    /// <summary>
    /// Class providing methods for conversion of an OBIS id to a text representation.
    /// </summary>
    public static class ObisToTextExtension
    {
        /// <summary>
        /// Retrieves a human-readable text for the specified OBIS id.
        /// </summary>
        /// <param name="obisId">The OBIS id to obtain a value description for.</param>
        /// <returns>A human-readable text for the OBIS id, or <see cref="System.String.Empty"/> if not applicable.</returns>
        public static string ToText(this ObisId obisId)
        {
            // A full-value match here takes precedence over every rule below. Two different full
            // values both map to "Herstellerkennung".
            switch ((ulong)obisId)
            {
                case 0x8181C78203FFUL:
                    return "Public Key";

                case 0x0100600505FFUL:
                    return "Statuswort";

                case 0x010000090B00UL:
                    return "Zeit";

                case 0x8181C78200FFUL:
                    return "Herstellerkennung";

                case 0x010060320101UL:
                    return "Herstellerkennung";

                case 0x0100000009FFUL:
                    return "Server-ID";
            }

            // Device id
            if (obisId.C == 0 && obisId.D == 0)
            {
                // Any id with C and D both zero ends here whatever its medium, so it never reaches
                // the masked or per-medium lookups. An E of zero gives the bare label; otherwise E
                // is appended, e.g. E = 2 gives "Geräte-ID 2".
                return obisId.E == 0 ? "Geräte-ID" : "Geräte-ID " + obisId.E;
            }

            // Only the low 32 bits of the numeric value are compared, so ids that differ only in
            // the higher bits get the same label. Because this runs after the device id rule, an
            // id that matches both gets the device id label.
            switch ((ulong)obisId & 0xFFFFFFFFUL)
            {
                case 0x901FFUL:
                    return "Uhrzeit";

                case 0x902FFUL:
                    return "Datum";

                case 0x616100FFUL:
                    return "Fehlerstatus";

                case 0x600101FFUL:
                    return "Geräteadresse";

                case 0x600109FFUL:
                    return "Eigentumsnummer";

                case 0x60010AFFUL:
                    return "Zählpunktbezeichnung";

                case 0x600100FFUL:
                    return "Seriennummer";
            }

            // Per-medium conversion covers only electricity, heat and gas. The abstract, heat cost
            // allocator, cooling, water and communication media, and any other value, get an empty
            // string.
            switch (obisId.Medium)
            {
                case ObisMedium.Electricity:
                    return ConvertElectricity(obisId);

                case ObisMedium.Heat:
                    return ConvertHeat(obisId);

                case ObisMedium.Gas:
                    return ConvertGas(obisId);

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Labels a gas id from a key with C in the high byte and D in the low byte, then adds the
        /// pre-value text from GetPrevalue.
        /// </summary>
        private static string ConvertGas(ObisId obisId)
        {
            // Stays empty when no case matches, which also suppresses the pre-value suffix below.
            string description = string.Empty;
            // Shift binds tighter than OR, so the key is (C << 8) | D. For example, C = 0x2B and D
            // = 0x0F give 0x2B0F. This holds as long as D fits in eight bits; a wider D would
            // overlap the bits of C.
            switch (obisId.C << 8 | obisId.D)
            {
                case 0x0300:
                    description = "Betriebsvolumen+ (Zählerstand)";
                    break;

                case 0x0315:
                    description = "Betriebsvolumen+ (Zählerstandsdifferenz)";
                    break;

                case 0x0301:
                    description = "Betriebsvolumen+ temperaturkompensiert (Zählerstand)";
                    break;

                case 0x0316:
                    description = "Betriebsvolumen+ temperaturkompensiert (Zählerstandsdifferenz)";
                    break;

                case 0x0302:
                    description = "Normvolumen+ gemessen (Zählerstand)";
                    break;

                case 0x0317:
                    description = "Normvolumen+ gemessen (Zählerstandsdifferenz)";
                    break;

                case 0x0D02:
                    description = "Normvolumen+ umgewertet (Zählerstand)";
                    break;

                case 0x0D15:
                    description = "Normvolumen+ umgewertet (Zählerstandsdifferenz)";
                    break;

                case 0x0600:
                    description = "Betriebsvolumen- (Zählerstand)";
                    break;

                case 0x0615:
                    description = "Betriebsvolumen- (Zählerstandsdifferenz)";
                    break;

                case 0x0601:
                    description = "Betriebsvolumen- temperaturkompensiert (Zählerstand)";
                    break;

                case 0x0616:
                    description = "Betriebsvolumen- temperaturkompensiert (Zählerstandsdifferenz)";
                    break;

                case 0x0602:
                    description = "Normvolumen- gemessen (Zählerstand)";
                    break;

                case 0x0617:
                    description = "Normvolumen- gemessen (Zählerstandsdifferenz)";
                    break;

                case 0x1002:
                    description = "Normvolumen- umgewertet (Zählerstand)";
                    break;

                case 0x1015:
                    description = "Normvolumen- umgewertet (Zählerstandsdifferenz)";
                    break;

                case 0x2B0F:
                    description = "Durchfluss";
                    break;

                case 0x2B10:
                    description = "Durchfluss temperaturkompensiert";
                    break;

                case 0x2B11:
                    description = "Durchfluss gemessen";
                    break;

                case 0x2902:
                    description = "Temperatur";
                    break;

                case 0x2A02:
                    description = "Druck";
                    break;
            }

            string prevalue = GetPrevalue(obisId);
            // The suffix is added only when both parts are non-empty. An unlisted C/D pair
            // therefore stays empty even when F is set, while key 0x2B0F with F = 3 gives
            // "Durchfluss, Vorwert 3".
            return string.IsNullOrEmpty(description) || string.IsNullOrEmpty(prevalue) ? description : description + ", " + prevalue;
        }

        /// <summary>
        /// Uses the same C/D key and pre-value rule as ConvertGas with its own table, e.g. C = 0x0A
        /// and D = 0 give "Temperatur".
        /// </summary>
        private static string ConvertHeat(ObisId obisId)
        {
            string description = string.Empty;
            switch (obisId.C << 8 | obisId.D)
            {
                case 0x0100:
                    description = "Energie (Zählerstand)";
                    break;

                case 0x0200:
                    description = "Volumen (Zählerstand)";
                    break;

                case 0x0800:
                    description = "Leistung";
                    break;

                case 0x0900:
                    description = "Durchfluss";
                    break;

                case 0x0A00:
                    description = "Temperatur";
                    break;

                case 0x0B00:
                    description = "Temperatur (Rücklauf)";
                    break;
            }

            string prevalue = GetPrevalue(obisId);
            return string.IsNullOrEmpty(description) || string.IsNullOrEmpty(prevalue) ? description : description + ", " + prevalue;
        }

        /// <summary>
        /// Builds an electricity label from the measurand (C), measurement mode (D) and tariff (E),
        /// leaving out the mode or the tariff when its lookup is empty.
        /// </summary>
        private static string ConvertElectricity(ObisId obisId)
        {
            // These two keys are handled before the lookups because GetElectricityMeasurand has no
            // entry for C = 0x0F or 0x10, so they would otherwise produce an empty string. Their E
            // value is ignored.
            if ((obisId.C << 8 | obisId.D) == 0x0F07 || (obisId.C << 8 | obisId.D) == 0x1007)
            {
                return "Aktuelle Wirkleistung";
            }

            // All three lookups run before any check, and each is independent of the others.
            string measurand = GetElectricityMeasurand(obisId);
            string mode = GetElectricityMeasurementMode(obisId);
            string tariff = GetElectricityTariff(obisId);

            // An unknown measurand discards the whole label, even when the mode and tariff are
            // known.
            if (string.IsNullOrEmpty(measurand))
            {
                return string.Empty;
            }

            // For example, C = 1, D = 0, E = 0xFF gives no mode and no tariff, so the result is
            // just "Σ Wirkleistung+".
            if (string.IsNullOrEmpty(tariff) && string.IsNullOrEmpty(mode))
            {
                return measurand;
            }

            if (string.IsNullOrEmpty(tariff))
            {
                // Reached with a mode but no tariff, e.g. C = 1, D = 7, E = 0xFF gives "Σ
                // Wirkleistung+, Momentanwert".
                return string.Format("{0}, {1}", measurand, mode);
            }

            // For example, C = 1, D = 8, E = 0 gives "Σ Wirkleistung+, Zeitintegral 1 (total)".
            // With D = 0 the mode is dropped, giving "Σ Wirkleistung+ (total)".
            return string.IsNullOrEmpty(mode)
                       ? string.Format("{0} ({1})", measurand, tariff)
                       : string.Format("{0}, {1} ({2})", measurand, mode, tariff);
        }

        /// <summary>
        /// Maps D to a mode name. D = 0 and any unlisted value give an empty string, and
        /// ConvertElectricity then leaves the mode out instead of rejecting the id.
        /// </summary>
        private static string GetElectricityMeasurementMode(ObisId obisId)
        {
            switch (obisId.D)
            {
                case 0x01:
                    return "Kumulativ-Minimum 1";

                case 0x02:
                    return "Kumulativ-Maximum 1";

                case 0x03:
                    return "Minimum 1";

                case 0x04:
                    return "Aktueller Mittelwert";

                case 0x05:
                    return "Letzter Mittelwert";

                case 0x06:
                    return "Maximum";

                case 0x07:
                    return "Momentanwert";

                case 0x08:
                    return "Zeitintegral 1";

                case 0x09:
                    return "Zeitintegral 2";

                case 0x0A:
                    return "Zeitintegral 3";

                case 0x0B:
                    return "Kumulativ-Minimum 2";

                case 0x0C:
                    return "Kumulativ-Maximum 2";

                case 0x0D:
                    return "Minimum 2";

                case 0x0E:
                    return "Aktueller Mittelwert 2";

                case 0x0F:
                    return "Letzter Mittelwert 2";

                case 0x10:
                    return "Maximum 2";

                case 0x15:
                    return "Kumulativ-Minimum 3";

                case 0x16:
                    return "Kumulativ-Maximum 3";

                case 0x17:
                    return "Minimum 3";

                case 0x18:
                    return "Aktueller Mittelwert 3";

                case 0x19:
                    return "Letzter Mittelwert 3";

                case 0x1A:
                    return "Maximum 3";

                case 0x1D:
                    return "Zeitintegral 5";

                case 0x37:
                    return "Prüfmittelwert";

                case 0x3A:
                    return "Prüf-Zeitintegral";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps C to a measurand name. Values not listed, such as 0x0B, 0x0C or those between the
        /// phase blocks, return empty, which makes the whole electricity label empty.
        /// </summary>
        private static string GetElectricityMeasurand(ObisId obisId)
        {
            switch (obisId.C)
            {
                case 0x01:
                    return "Σ Wirkleistung+";

                case 0x02:
                    return "Σ Wirkleistung-";

                case 0x03:
                    return "Σ Blindleistung+";

                case 0x04:
                    return "Σ Blindleistung-";

                case 0x05:
                    return "Σ Blindleistung Q I";

                case 0x06:
                    return "Σ Blindleistung Q II";

                case 0x07:
                    return "Σ Blindleistung Q III";

                case 0x08:
                    return "Σ Blindleistung+ IV";

                case 0x09:
                    return "Σ Scheinleistung+";

                case 0x0A:
                    return "Σ Scheinleistung-";

                case 0x0D:
                    return "Leistungsfaktor";

                case 0x0E:
                    return "Frequenz";

                case 0x15:
                    return "L1 Wirkleistung+";

                case 0x16:
                    return "L1 Wirkleistung-";

                case 0x17:
                    return "L1 Blindleistung+";

                case 0x18:
                    return "L1 Blindleistung-";

                case 0x19:
                    return "L1 Blindleistung Q I";

                case 0x1A:
                    return "L1 Blindleistung Q II";

                case 0x1B:
                    return "L1 Blindleistung Q III";

                case 0x1C:
                    return "L1 Blindleistung+ IV";

                case 0x1D:
                    return "L1 Scheinleistung+";

                case 0x1E:
                    return "L1 Scheinleistung-";

                case 0x1F:
                    return "L1 Strom";

                case 0x20:
                    return "L1 Spannung";

                case 0x21:
                    return "L1 Leistungsfaktor";

                case 0x29:
                    return "L2 Wirkleistung+";

                case 0x2A:
                    return "L2 Wirkleistung-";

                case 0x2B:
                    return "L2 Blindleistung+";

                case 0x2C:
                    return "L2 Blindleistung-";

                case 0x2D:
                    return "L2 Blindleistung Q I";

                case 0x2E:
                    return "L2 Blindleistung Q II";

                case 0x2F:
                    return "L2 Blindleistung Q III";

                case 0x30:
                    return "L2 Blindleistung+ IV";

                case 0x31:
                    return "L2 Scheinleistung+";

                case 0x32:
                    return "L2 Scheinleistung-";

                case 0x33:
                    return "L2 Strom";

                case 0x34:
                    return "L2 Spannung";

                case 0x35:
                    return "L2 Leistungsfaktor";

                case 0x3D:
                    return "L3 Wirkleistung+";

                case 0x3E:
                    return "L3 Wirkleistung-";

                case 0x3F:
                    return "L3 Blindleistung+";

                case 0x40:
                    return "L3 Blindleistung-";

                case 0x41:
                    return "L3 Blindleistung Q I";

                case 0x42:
                    return "L3 Blindleistung Q II";

                case 0x43:
                    return "L3 Blindleistung Q III";

                case 0x44:
                    return "L3 Blindleistung+ IV";

                case 0x45:
                    return "L3 Scheinleistung+";

                case 0x46:
                    return "L3 Scheinleistung-";

                case 0x47:
                    return "L3 Strom";

                case 0x48:
                    return "L3 Spannung";

                case 0x49:
                    return "L3 Leistungsfaktor";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Zero is labelled "total", while 0xFF yields no tariff text at all. Any other E is
        /// printed as a number, e.g. E = 2 gives "Tarif 2".
        /// </summary>
        private static string GetElectricityTariff(ObisId obisId)
        {
            switch (obisId.E)
            {
                case 0x00:
                    return "total";

                case 0xFF:
                    return string.Empty;

                default:
                    return string.Format("Tarif {0}", obisId.E);
            }
        }

        /// <summary>
        /// Both 0 and 0xFF in F mean no pre-value. Any other value is appended as a number, e.g. F
        /// = 1 gives "Vorwert 1".
        /// </summary>
        private static string GetPrevalue(ObisId obisId)
        {
            return (obisId.F == 0xFF || obisId.F == 0) ? string.Empty : "Vorwert " + obisId.F;
        }
    }
}
