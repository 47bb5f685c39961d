/*
 * Turns an ObisId into a localized, human-readable label by mapping it to a resource key and
 * reading that key from this assembly's embedded resources for a chosen culture. ToLabel tries its
 * checks in a fixed order: a table of exact 64-bit identifier values, then two more exact-value
 * tables, then a device-ID rule for C and D both zero, then a table matched on the low 32 bits
 * only, and finally a builder chosen by obisId.Medium. The first hit wins, and an identifier that
 * matches nothing gets an empty string. The electricity builder combines measurand, measurement
 * mode and tariff texts through format resources, while the gas, heat and water builders add a
 * prevalue text taken from F. Every lookup goes through one static ResourceManager created in the
 * static constructor.
 */
using System;
using System.Text;
using System.Resources;
using System.Globalization;

namespace SOLSALIA.Metering.Obis.Labels
{
    /// <summary>
    /// Static so that ToLabel can be called as an extension method on any ObisId. The class keeps
    /// no state apart from the shared ResourceManager, and every method is a pure lookup from
    /// identifier fields to resource text.
    /// </summary>
    public static class ObisToLabelExtension
    {
        /// <summary>
        /// Runs once, before the first member of the class is used, so ResourceManager is already
        /// set when GetString runs. The base name must equal the name of the embedded resources in
        /// this assembly. The ResourceManager constructor does not check this, so a wrong name
        /// shows up on the first lookup as a MissingManifestResourceException.
        /// </summary>
        static ObisToLabelExtension()
        {
            ResourceManager = new ResourceManager("SOLSALIA.Metering.Obis.Labels.Properties.Resources", typeof(ObisToLabelExtension).Assembly);
        }

        /// <summary>
        /// Shared by both GetString overloads and by every label path. It is assigned only in the
        /// static constructor.
        /// </summary>
        private static readonly ResourceManager ResourceManager;

        /// <summary>
        /// ResourceManager.GetString tries the requested culture and then its parent cultures
        /// before falling back to the neutral resources. It returns null when the key is found
        /// nowhere. Callers in this class test results with IsNullOrEmpty or IsNullOrWhiteSpace, so
        /// a missing key acts like "no label" wherever it is checked.
        /// </summary>
        private static string GetString(string key, CultureInfo culture)
        {
            return ResourceManager.GetString(key, culture);
        }

        /// <summary>
        /// The resource text is used as a composite format string whose placeholders such as {0}
        /// are filled from args. For example, OBIS_TARIFF_N with E equal to 2 receives 2 as its
        /// argument. The culture chooses only which text is loaded; String.Format without a
        /// provider formats the numbers using the current culture. If the key is missing, the
        /// format string is null and String.Format throws ArgumentNullException, so every key
        /// passed here must exist.
        /// </summary>
        private static string GetString(string key, CultureInfo culture, params object[] args)
        {
            return String.Format(ResourceManager.GetString(key, culture), args);
        }

        /// <summary>
        /// Uses CurrentUICulture, the culture .NET uses for resource lookups, so labels follow the
        /// thread's UI language.
        /// </summary>
        public static string ToLabel(this ObisId obisId)
        {
            return ObisToLabelExtension.ToLabel(obisId, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Main dispatcher. It returns the first label found in the order described above, or
        /// String.Empty when no rule applies. If a rule matches but its key has no resource, the
        /// result from that rule is null and is returned as is, since the exact-value branches do
        /// not test for null.
        /// </summary>
        public static string ToLabel(this ObisId obisId, CultureInfo culture)
        {
            // Converting to UInt64 gives the whole identifier as one number. A full match here
            // takes priority over every later rule, including the per-medium builders, for that
            // same identifier.
            switch ((UInt64)obisId)
            {
                case 1099511629311:
                    return GetString("OBIS_SERIAL_NUMBER", culture);
                case 1099512220416:
                    return GetString("OBIS_TIME", culture);
                case 1099528929376:
                    return GetString("OBIS_BM_PARAM_HISTORIC_CONSUMPTION_DAY", culture);
                case 1099528929377:
                    return GetString("OBIS_BM_PARAM_HISTORIC_CONSUMPTION_WEEK", culture);
                case 1099528929378:
                    return GetString("OBIS_BM_PARAM_HISTORIC_CONSUMPTION_MONTH", culture);
                case 1099528929379:
                    return GetString("OBIS_BM_PARAM_HISTORIC_CONSUMPTION_YEAR", culture);
                case 1099528929380:
                    return GetString("OBIS_BM_PARAM_HISTORIC_CONSUMPTION_USER", culture);
                case 1099545706592:
                    return GetString("OBIS_BM_PARAM_HISTORIC_FEED_DAY", culture);
                case 1099545706593:
                    return GetString("OBIS_BM_PARAM_HISTORIC_FEED_WEEK", culture);
                case 1099545706594:
                    return GetString("OBIS_BM_PARAM_HISTORIC_FEED_MONTH", culture);
                case 1099545706595:
                    return GetString("OBIS_BM_PARAM_HISTORIC_FEED_YEAR", culture);
                case 1099545706596:
                    return GetString("OBIS_BM_PARAM_HISTORIC_FEED_USER", culture);
                // Two distinct values in this table map to OBIS_BM_FIRMWARE_VERSION, so a label
                // does not identify a single value.
                case 1099511758848:
                    return GetString("OBIS_BM_FIRMWARE_VERSION", culture);
                case 1099511758849:
                    return GetString("OBIS_BM_FIRMWARE_VERSION_OPT1", culture);
                case 1099511758850:
                    return GetString("OBIS_BM_FIRMWARE_VERSION_OPT2", culture);
                case 1099511759103:
                    return GetString("OBIS_BM_FIRMWARE_VERSION", culture);
                case 1101091897345:
                    return GetString("OBIS_SECOND_INDEX", culture);
                case 1101091897346:
                    return GetString("OBIS_BM_PUBLIC_KEY", culture);
                case 1101091897347:
                    return GetString("OBIS_BM_METER_CERTIFICATE", culture);
                case 1101091897350:
                    return GetString("OBIS_BM_PARAM_SYMMETRIC_INITIAL_KEY", culture);
                case 1101091897352:
                    return GetString("OBIS_BM_GATEWAY_CERTIFICATE", culture);
                case 1101091897601:
                    return GetString("OBIS_BM_PARAM_POWER_ON_LCD_ENABLED", culture);
                case 1101091897602:
                    return GetString("OBIS_BM_PARAM_VENDOR_SPECIFIC_INFO_ENABLED", culture);
                case 1101091897603:
                    return GetString("OBIS_BM_MAGNET_MANIPULATION_COUNT", culture);
                case 1101091897604:
                    return GetString("OBIS_BM_PARAM_MAGNET_MANUPULATION_DETECTION_ENABLED", culture);
                case 1101091897605:
                    return GetString("OBIS_BM_DEVICE_CLASS", culture);
                case 1101091897606:
                    return GetString("OBIS_BM_PARAM_PIN_CODE_ENABLED", culture);
                case 1101091897608:
                    return GetString("OBIS_BM_PARAM_HISTORIC_DATA_ON_LCD_ENABLED", culture);
                case 1101091897609:
                    return GetString("OBIS_BM_PARAM_MECHANIC_MANIPULATION_DETECTION_ENABLED", culture);
                case 1101091897610:
                    return GetString("OBIS_BM_MECHANIC_MANIPULATION_COUNT", culture);
                case 1101091897611:
                    return GetString("OBIS_BM_PARAM_RLM_LED_ACTIVE_REACTIVE", culture);
                case 1101091897612:
                    return GetString("OBIS_BM_PARAM_LMN_TARIFF_COONTROL", culture);
                case 1101091897613:
                    return GetString("OBIS_BM_PARAM_TARIFF_CONFIGURATION", culture);
                // Three distinct identifier values share the status word label.
                case 1101122568447:
                    return GetString("OBIS_STATUS_WORD", culture);
                case 1101122568703:
                    return GetString("OBIS_STATUS_WORD", culture);
                case 1101122569727:
                    return GetString("OBIS_STATUS_WORD", culture);
                // The same manufacturer key is also returned by a second, much larger value
                // further down.
                case 1101125517569:
                    return GetString("OBIS_MANUFACTURER_ID", culture);
                case 1101125517572:
                    return GetString("OBIS_BM_HARDWARE_VERSION", culture);
                case 1105423500543:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_MEASUREMENT_MODE", culture);
                case 1105423500799:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_TARIFF_OPTION_ENABLED", culture);
                case 1105423501055:
                    return GetString("OBIS_DRATEVEX_BM_METER_TYPE", culture);
                case 1105423501567:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_DISPLAY_POWER_FOR_ONE_HOUR_AFTER_POWER_UP", culture);
                case 1105423501823:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_GRID_OPTION_ENABLED", culture);
                case 1105423502079:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_DISPLAY_POWER_FOR_ONE_HOUR_AFTER_POWER_UP_ENABLED", culture);
                case 1105423502335:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_LMN_BAUDRATE_ENABLED", culture);
                case 1105423502847:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_LMN_BAUDRATE", culture);
                case 1105423503359:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_KEY_S2_MODE", culture);
                case 1105423504127:
                    return GetString("OBIS_DRATEVEX_BM_PARAM_DECIMAL_PLACE", culture);
                case 1105423504383:
                    return GetString("OBIS_DRATEVEX_BM_COMMUNICATION_DELAY_MEASUREMENT", culture);
                case 142394397950975:
                    return GetString("OBIS_MANUFACTURER_ID", culture);
                case 142394397951487:
                    return GetString("OBIS_PUBLIC_KEY", culture);
                case 1099511630335:
                    return GetString("OBIS_SERVER_ID", culture);
                // Reached only when no exact value above matched. The order of the steps below
                // decides which label wins when an identifier fits more than one rule.
                default: {
                    // Checked before the device-ID rule and the per-medium builders, so an exact
                    // value listed in GetDratevexDvs74Label overrides them. An empty result means
                    // "not listed" and lets the chain go on.
                    string dratevexDvs74Label = GetDratevexDvs74Label((ObisId)obisId, culture);
                    if (!String.IsNullOrWhiteSpace(dratevexDvs74Label)) {
                        return dratevexDvs74Label;
                    }

                    // Consulted only after the Dvs74 table misses. An empty result again passes
                    // control to the generic rules below.
                    string dratevexBabLabel = GetDratevexBabLabel((ObisId)obisId, culture);
                    if (!String.IsNullOrWhiteSpace(dratevexBabLabel)) {
                        return dratevexBabLabel;
                    }
                    // Applies to any medium: once C and D are both zero, the later rules are never
                    // reached. E equal to 0 gives the plain device-ID label; any other E is passed
                    // as the number for the formatted key, for example E 3 becomes
                    // OBIS_DEVICE_ID_N with 3.
                    if (obisId.C == 0 && obisId.D == 0) {
                        if (obisId.E == 0) {
                            return GetString("OBIS_DEVICE_ID", culture);
                        }
                        else {
                            return GetString("OBIS_DEVICE_ID_N", culture, obisId.E);
                        }
                    }

                    // Masking with 0xFFFFFFFF keeps only the low 32 bits, so these values match
                    // whatever the upper 32 bits of the identifier hold. For example, any
                    // identifier whose low 32 bits equal 590335 gets OBIS_TIME here, unless an
                    // earlier rule already matched it.
                    switch ((UInt64)obisId & 0xFFFFFFFF) {
                        case 590335:
                            return GetString("OBIS_TIME", culture);
                        case 590591:
                            return GetString("OBIS_DATE", culture);
                        case 1633747199:
                            return GetString("OBIS_ERROR_STATUS", culture);
                        case 1610678783:
                            return GetString("OBIS_DEVICE_ADDRESS", culture);
                        case 1610680831:
                            return GetString("OBIS_OWNERSHIP_NUMBER", culture);
                        case 1610681087:
                            return GetString("OBIS_METERING_POINT_ID", culture);
                        case 1610678527:
                            return GetString("OBIS_SERIAL_NUMBER", culture);
                    }
                    // Final dispatch on the medium. A medium not listed here falls out of the
                    // switch to the empty-string result.
                    switch (obisId.Medium) {
                        case ObisMedium.Electricity:
                            return ConvertElectricity(obisId, culture);
                        case ObisMedium.Heat:
                            return ConvertHeat(obisId, culture);
                        case ObisMedium.Gas:
                            return ConvertGas(obisId, culture);
                        case ObisMedium.WaterCold:
                            return ConvertWaterCold(obisId, culture);
                        case ObisMedium.WaterHot:
                            return ConvertWaterHot(obisId, culture);
                        default:
                            break;
                    }
                    // Empty, not null, signals that no rule knew this identifier.
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Maps the C and D fields of a gas identifier to a label key, then appends the prevalue
        /// text from F when F holds a real value. A pair that is not listed leaves label empty.
        /// </summary>
        private static string ConvertGas(ObisId obisId, CultureInfo culture)
        {
            string label = String.Empty;

            // Packs C into the high byte and D into the low byte, assuming D is below 256. For
            // example, 0x300 means C 3 and D 0, and 0x315 means C 3 and D 0x15 (21). The same
            // packing is used by the heat and water builders.
            switch (obisId.C << 8 | obisId.D) {
                case 0x300:
                    label = GetString("OBIS_GAS_ACTUAL_VOLUME_FORWARD_METER_READING", culture);
                    break;
                // Reading differences use D 21, 22 or 23 alongside the reading codes with D 0, 1
                // or 2 and the same C. For example, 0x315 pairs with 0x300.
                case 0x315:
                    label = GetString("OBIS_GAS_ACTUAL_VOLUME_FORWARD_METER_READING_DIFFERENCE", culture);
                    break;
                case 0x301:
                    label = GetString("OBIS_GAS_ACTUAL_VOLUME_FORWARD_TEMPERATURE_CONVERTED_METER_READING", culture);
                    break;
                case 0x316:
                    label = GetString("OBIS_GAS_ACTUAL_VOLUME_FORWARD_TEMPERATURE_CONVERTED_METER_READING_DIFFERENCE", culture);
                    break;
                case 0x302:
                    label = GetString("OBIS_GAS_STANDARD_VOLUME_FORWARD_METER_READING", culture);
                    break;
                case 0x317:
                    label = GetString("OBIS_GAS_STANDARD_VOLUME_FORWARD_METER_READING_DIFFERENCE", culture);
                    break;
                // 0xD02 means C 13 and D 2, and 0x1002 below means C 16 and D 2. These are the
                // standard-volume temperature-converted readings for forward and feed.
                case 0xD02:
                    label = GetString("OBIS_GAS_STANDARD_VOLUME_FORWARD_TEMPERATURE_CONVERTED_METER_READING", culture);
                    break;
                case 0xD15:
                    label = GetString("OBIS_GAS_STANDARD_VOLUME_FORWARD_TEMPERATURE_CONVERTED_METER_READING_DIFFERENCE", culture);
                    break;
                case 0x600:
                    label = GetString("OBIS_GAS_ACTUAL_VOLUME_FEED_METER_READING", culture);
                    break;
                case 0x615:
                    label = GetString("OBIS_GAS_ACTUAL_VOLUME_FEED_METER_READING_DIFFERENCE", culture);
                    break;
                case 0x601:
                    label = GetString("OBIS_GAS_ACTUAL_VOLUME_FEED_TEMPERATURE_CONVERTED_METER_READING", culture);
                    break;
                case 0x616:
                    label = GetString("OBIS_GAS_ACTUAL_VOLUME_FEED_TEMPERATURE_CONVERTED_METER_READING_DIFFERENCE", culture);
                    break;
                case 0x602:
                    label = GetString("OBIS_GAS_STANDARD_VOLUME_FEED_METER_READING", culture);
                    break;
                case 0x617:
                    label = GetString("OBIS_GAS_STANDARD_VOLUME_FEED_METER_READING_DIFFERENCE", culture);
                    break;
                case 0x1002:
                    label = GetString("OBIS_GAS_STANDARD_VOLUME_FEED_TEMPERATURE_CONVERTED_METER_READING", culture);
                    break;
                case 0x1015:
                    label = GetString("OBIS_GAS_STANDARD_VOLUME_FEED_TEMPERATURE_CONVERTED_METER_READING_DIFFERENCE", culture);
                    break;
                // 0x2B0F through 0x2B11 share C 43 with D 15, 16 and 17. 0x2902 and 0x2A02 are C
                // 41 and C 42, each with D 2.
                case 0x2B0F:
                    label = GetString("OBIS_GAS_FLOW_RATE", culture);
                    break;
                case 0x2B10:
                    label = GetString("OBIS_GAS_FLOW_RATE_TEMPERATURE_CONVERTED", culture);
                    break;
                case 0x2B11:
                    label = GetString("OBIS_GAS_FLOW_RATE_STANDARD", culture);
                    break;
                case 0x2902:
                    label = GetString("OBIS_GAS_TEMPERATURE", culture);
                    break;
                case 0x2A02:
                    label = GetString("OBIS_GAS_PRESSURE", culture);
                    break;
            }

            // The prevalue comes from F. When it is non-empty it is joined to the label with ", ".
            // For example, F 1 gives the label followed by ", " and OBIS_PREVALUE_N formatted with
            // 1.
            var prevalue = GetPrevalue(obisId, culture);
            if (String.IsNullOrEmpty(prevalue))
                return label;

            else
                return label + ", " + prevalue;
        }

        /// <summary>
        /// Same packing and prevalue handling as ConvertGas, with only two keys.
        /// </summary>
        private static string ConvertWaterCold(ObisId obisId, CultureInfo culture)
        {
            string label = String.Empty;

            // 0x100 means C 1 and D 0 (total volume), and 0x200 means C 2 and D 0 (flow rate).
            switch (obisId.C << 8 | obisId.D) {
                case 0x100:
                    label = GetString("OBIS_WATER_COLD_VOLUME_TOTAL", culture);
                    break;
                case 0x200:
                    label = GetString("OBIS_WATER_COLD_FLOW_RATE", culture);
                    break;
            }

            // F of 0 or 0xFF adds nothing; any other F adds the prevalue text.
            var prevalue = GetPrevalue(obisId, culture);
            if (String.IsNullOrEmpty(prevalue))
                return label;

            else
                return label + ", " + prevalue;
        }

        /// <summary>
        /// Uses the same C and D codes as ConvertWaterCold but returns the hot-water keys, so the
        /// medium alone separates the two.
        /// </summary>
        private static string ConvertWaterHot(ObisId obisId, CultureInfo culture)
        {
            string label = String.Empty;

            switch (obisId.C << 8 | obisId.D) {
                case 0x100:
                    label = GetString("OBIS_WATER_HOT_VOLUME_TOTAL", culture);
                    break;
                case 0x200:
                    label = GetString("OBIS_WATER_HOT_FLOW_RATE", culture);
                    break;
            }

            var prevalue = GetPrevalue(obisId, culture);
            if (String.IsNullOrEmpty(prevalue))
                return label;

            else
                return label + ", " + prevalue;
        }

        /// <summary>
        /// Maps the heat C and D codes to labels, again with D 0 in every case, and appends the
        /// prevalue in the same way as the other non-electric builders.
        /// </summary>
        private static string ConvertHeat(ObisId obisId, CultureInfo culture)
        {
            string label = String.Empty;

            // Examples: 0x800 means C 8, 0xA00 means C 10 and 0xB00 means C 11, each with D 0. Any
            // D other than 0 leaves label empty.
            switch (obisId.C << 8 | obisId.D) {
                case 0x100:
                    label = GetString("OBIS_HEAT_ENERGY_TOTAL_CURRENT_VALUE", culture);
                    break;
                case 0x200:
                    label = GetString("OBIS_HEAT_VOLUME_ACCUMULATED_TOTAL_CURRENT_VALUE", culture);
                    break;
                case 0x800:
                    label = GetString("OBIS_HEAT_POWER_AVERAGE_CURRENT_VALUE", culture);
                    break;
                case 0x900:
                    label = GetString("OBIS_HEAT_FLOW_RATE", culture);
                    break;
                case 0xA00:
                    label = GetString("OBIS_HEAT_FLOW_TEMPERATURE", culture);
                    break;
                case 0xB00:
                    label = GetString("OBIS_HEAT_FLOW_RETURN_TEMPERATURE", culture);
                    break;
            }

            var prevalue = GetPrevalue(obisId, culture);
            if (String.IsNullOrEmpty(prevalue))
                return label;

            else
                return label + ", " + prevalue;
        }


        /// <summary>
        /// Builds an electricity label in three stages. Fixed C and D pairs come first, then fixed
        /// C, D and E triples, and then a composed label from measurand (C, refined by D),
        /// measurement mode (D) and tariff (E). The composed path returns empty whenever C has no
        /// measurand.
        /// </summary>
        private static string ConvertElectricity(ObisId obisId, CultureInfo culture)
        {
            // 0xF07 means C 15 and D 7, and 0x1007 means C 16 and D 7. Both return the sum active
            // power label for any E, and no tariff or mode text is added.
            switch (obisId.C << 8 | obisId.D) {
                case 0xF07: 
                case 0x1007:
                    return GetString("OBIS_ELECTRICITY_SUM_ACTIVE_POWER", culture);
            }

            // Packs C, D and E into three bytes. For example, 0x510701 means C 0x51 (81), D 7 and
            // E 1, so E alone picks which phase-angle pair is shown.
            switch (obisId.C << 16 | obisId.D << 8 | obisId.E) {
                case 0x510701:
                    return GetString("OBIS_ELECTRICITY_PHASE_ANGLE_U2U1", culture);
                case 0x510702:
                    return GetString("OBIS_ELECTRICITY_PHASE_ANGLE_U3U1", culture);
                case 0x510704:
                    return GetString("OBIS_ELECTRICITY_PHASE_ANGLE_I1U1", culture);
                case 0x51070F:
                    return GetString("OBIS_ELECTRICITY_PHASE_ANGLE_I2U2", culture);
                case 0x51071A:
                    return GetString("OBIS_ELECTRICITY_PHASE_ANGLE_I3U3", culture);

                // 0x240700, 0x380700 and 0x4C0700 mean C 36, 56 and 76, each with D 7 and E 0:
                // active power for each phase.
                case 0x240700:
                    return GetString("OBIS_ELECTRICITY_ACTIVE_POWER_L1", culture);
                case 0x380700:
                    return GetString("OBIS_ELECTRICITY_ACTIVE_POWER_L2", culture);
                case 0x4C0700:
                    return GetString("OBIS_ELECTRICITY_ACTIVE_POWER_L3", culture);
                // 0x0300 means C 0, D 3 and E 0. C 0 can reach this point because the device-ID
                // rule in ToLabel catches only D 0.
                case 0x0300:
                    return GetString("OBIS_ELECTRICITY_IMPULSE_CONSTANT", culture);
            }

            // All four parts are computed up front, and each helper returns an empty string for a
            // field it does not know. The checks below then pick a format by which parts are
            // present.
            var electricityMeasurand = GetElectricityMeasurand(obisId, culture);
            var electricityMeasurementMode = GetElectricityMeasurementMode(obisId, culture);
            var electricityTariff = GetElectricityTariff(obisId, culture);
            var prevalue = GetPrevalue(obisId, culture);

            // A missing measurand always gives an empty result, even when mode and tariff exist.
            // Worked example with C 1, D 8, E 0: measurand is the sum plus active-power text, mode
            // is TIME_INTEGRAL_1 and tariff is TARIFF_TOTAL, so the three-argument format is used.
            // With E 255 the tariff is empty and the two-argument measurand-and-mode format is
            // used instead. With D 0 and E 255 as well, the measurand is returned alone.
            if (String.IsNullOrEmpty(electricityMeasurand))
                return String.Empty;

            else if (String.IsNullOrEmpty(electricityTariff) && String.IsNullOrEmpty(electricityMeasurementMode))
                return electricityMeasurand;

            else if (String.IsNullOrEmpty(electricityTariff))
                return GetString("OBIS_ELECTRICITY_FORMAT_MEASURAND_MEASUREMENT_MODE", culture, electricityMeasurand, electricityMeasurementMode);

            else if (String.IsNullOrEmpty(electricityMeasurementMode))
                return GetString("OBIS_ELECTRICITY_FORMAT_MEASURAND_TARIFF", culture, electricityMeasurand, electricityTariff);

            else
                return GetString("OBIS_ELECTRICITY_FORMAT_MEASURAND_MEASUREMENT_MODE_WITH_TARIFF", culture, electricityMeasurand, electricityMeasurementMode, electricityTariff);
        }



        /// <summary>
        /// Maps the D field to a measurement-mode key. Values with no entry, including 0 and 17 to
        /// 20, return empty, so the composed label then leaves out the mode.
        /// </summary>
        private static string GetElectricityMeasurementMode(ObisId obisId, CultureInfo culture)
        {
            // The codes come in groups: 1 to 6 map to the variants ending in 1, 11 to 16 to those
            // ending in 2, and 21 to 26 to those ending in 3, each in the same order of cumulative
            // minimum, cumulative maximum, minimum, current average, last average and maximum.
            switch (obisId.D) {
                case 1:
                    return GetString("OBIS_ELECTRICITY_CUMULATIVE_MINIMUM_1", culture);
                case 2:
                    return GetString("OBIS_ELECTRICITY_CUMULATIVE_MAXIMUM_1", culture);
                case 3:
                    return GetString("OBIS_ELECTRICITY_MINIMUM_1", culture);
                case 4:
                    return GetString("OBIS_ELECTRICITY_CURRENT_AVERAGE_1", culture);
                case 5:
                    return GetString("OBIS_ELECTRICITY_LAST_AVERAGE_1", culture);
                case 6:
                    return GetString("OBIS_ELECTRICITY_MAXIMUM_1", culture);
                case 7:
                    return GetString("OBIS_ELECTRICITY_INSTANTANEOUS_VALUE", culture);
                case 8:
                    return GetString("OBIS_ELECTRICITY_TIME_INTEGRAL_1", culture);
                case 9:
                    return GetString("OBIS_ELECTRICITY_TIME_INTEGRAL_2", culture);
                case 10:
                    return GetString("OBIS_ELECTRICITY_TIME_INTEGRAL_3", culture);
                case 11:
                    return GetString("OBIS_ELECTRICITY_CUMULATIVE_MINIMUM_2", culture);
                case 12:
                    return GetString("OBIS_ELECTRICITY_CUMULATIVE_MAXIMUM_2", culture);
                case 13:
                    return GetString("OBIS_ELECTRICITY_MINIMUM_2", culture);
                case 14:
                    return GetString("OBIS_ELECTRICITY_CURRENT_AVERAGE_2", culture);
                case 15:
                    return GetString("OBIS_ELECTRICITY_LAST_AVERAGE_2", culture);
                case 16:
                    return GetString("OBIS_ELECTRICITY_MAXIMUM_2", culture);
                case 21:
                    return GetString("OBIS_ELECTRICITY_CUMULATIVE_MINIMUM_3", culture);
                case 22:
                    return GetString("OBIS_ELECTRICITY_CUMULATIVE_MAXIMUM_3", culture);
                case 23:
                    return GetString("OBIS_ELECTRICITY_MINIMUM_3", culture);
                case 24:
                    return GetString("OBIS_ELECTRICITY_CURRENT_AVERAGE_3", culture);
                case 25:
                    return GetString("OBIS_ELECTRICITY_LAST_AVERAGE_3", culture);
                case 26:
                    return GetString("OBIS_ELECTRICITY_MAXIMUM_3", culture);
                case 29:
                    return GetString("OBIS_ELECTRICITY_TIME_INTEGRAL_5", culture);
                case 55:
                    return GetString("OBIS_ELECTRICITY_TEST_AVERAGE", culture);
                case 58:
                    return GetString("OBIS_ELECTRICITY_TEST_TIME_INTEGRAL", culture);
                // An empty result, not null, is what ConvertElectricity tests for when it leaves
                // out the mode.
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Produces the measured quantity for a C value, usually by formatting
        /// OBIS_ELECTRICITY_MEASURAND_FORMAT with a scope text (sum or phase) and a quantity text.
        /// An unknown C returns empty, which makes the whole electricity label empty.
        /// </summary>
        private static string GetElectricityMeasurand(ObisId obisId, CultureInfo culture)
        {
            // With D 8, C 5 to 8 take the reactive energy keys for the four quadrants instead of
            // the reactive power keys. Any other C with D 8 falls through to the general switch.
            if (obisId.D == 8) {
                switch (obisId.C) {
                    case 5:
                        return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_ENERGY_QI", culture));
                    case 6:
                        return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_ENERGY_QII", culture));
                    case 7:
                        return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_ENERGY_QIII", culture));
                    case 8:
                        return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_ENERGY_QIV", culture));
                }
            }

            // With D 7, C 5 to 8 return the quadrant reactive power keys right away. Other C
            // values fall through.
            if (obisId.D == 7) {
                switch (obisId.C) {
                    case 5:
                        return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QI", culture));
                    case 6:
                        return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QII", culture));
                    case 7:
                        return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIII", culture));
                    case 8:
                        return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIV", culture));
                }
            }

            // C values 1 to 10 give the sum scope. The L1, L2 and L3 blocks repeat those ten
            // quantities at an offset of 20, 40 or 60 and then add current, voltage and power
            // factor. For example, C 41 is L2 active plus and C 72 is L3 voltage.
            switch (obisId.C) {
                case 1:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_ACITVE_POWER_PLUS", culture));
                case 2:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_ACITVE_POWER_MINUS", culture));
                case 3:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_PLUS", culture));
                case 4:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_MINUS", culture));
                case 5:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QI", culture));
                case 6:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QII", culture));
                case 7:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIII", culture));
                case 8:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIV", culture));
                case 9:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_APPARENT_POWER_PLUS", culture));
                case 10:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_SUM", culture), GetString("OBIS_ELECTRICITY_APPARENT_POWER_MINUS", culture));
                // C 13 and 14 are returned as a single key with no scope text, unlike every other
                // case in this switch.
                case 13:
                    return GetString("OBIS_ELECTRICITY_POWER_FACTOR", culture);
                case 14:
                    return GetString("OBIS_ELECTRICITY_FREQUENCY", culture);

                // The L1 block covers C 21 to 33. C 30 below follows the same pattern even though
                // a blank line separates it from its return.
                case 21:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_ACITVE_POWER_PLUS", culture));
                case 22:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_ACITVE_POWER_MINUS", culture));
                case 23:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_PLUS", culture));
                case 24:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_MINUS", culture));
                case 25:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QI", culture));
                case 26:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QII", culture));
                case 27:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIII", culture));
                case 28:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIV", culture));
                case 29:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_APPARENT_POWER_PLUS", culture));
                case 30:

                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_APPARENT_POWER_MINUS", culture));
                case 31:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_CURRENT", culture));
                case 32:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_VOLTAGE", culture));
                case 33:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L1", culture), GetString("OBIS_ELECTRICITY_POWER_FACTOR", culture));

                // The L2 block covers C 41 to 53 and has the same order as L1.
                case 41:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_ACITVE_POWER_PLUS", culture));
                case 42:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_ACITVE_POWER_MINUS", culture));
                case 43:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_PLUS", culture));
                case 44:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_MINUS", culture));
                case 45:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QI", culture));
                case 46:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QII", culture));
                case 47:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIII", culture));
                case 48:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIV", culture));
                case 49:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_APPARENT_POWER_PLUS", culture));
                case 50:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_APPARENT_POWER_MINUS", culture));
                case 51:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_CURRENT", culture));
                case 52:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_VOLTAGE", culture));
                case 53:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L2", culture), GetString("OBIS_ELECTRICITY_POWER_FACTOR", culture));

                // The L3 block covers C 61 to 73 and has the same order as L1.
                case 61:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_ACITVE_POWER_PLUS", culture));
                case 62:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_ACITVE_POWER_MINUS", culture));
                case 63:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_PLUS", culture));
                case 64:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_MINUS", culture));
                case 65:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QI", culture));
                case 66:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QII", culture));
                case 67:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIII", culture));
                case 68:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_REACTIVE_POWER_QIV", culture));
                case 69:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_APPARENT_POWER_PLUS", culture));
                case 70:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_APPARENT_POWER_MINUS", culture));
                case 71:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_CURRENT", culture));
                case 72:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_VOLTAGE", culture));
                case 73:
                    return GetString("OBIS_ELECTRICITY_MEASURAND_FORMAT", culture, GetString("OBIS_ELECTRICITY_MEASURAND_L3", culture), GetString("OBIS_ELECTRICITY_POWER_FACTOR", culture));

                // Codes between the blocks, such as 11, 12, 15 to 20 and 34 to 40, land here and
                // give an empty measurand.
                default:
                    return String.Empty;
            }
        }
        /// <summary>
        /// Turns E into tariff text. The value 0 means the total, 255 means no tariff and gives an
        /// empty string, and any other value is formatted into OBIS_TARIFF_N. For example, E 1
        /// becomes that key with 1.
        /// </summary>
        private static string GetElectricityTariff(ObisId obisId, CultureInfo culture)
        {
            switch (obisId.E) {
                case 0:
                    return GetString("OBIS_TARIFF_TOTAL", culture);
                // The empty result makes ConvertElectricity use a format without a tariff
                // argument.
                case 255:
                    return String.Empty;
                default:
                    return GetString("OBIS_TARIFF_N", culture, obisId.E);
            }
        }

        /// <summary>
        /// Turns F into the prevalue suffix used by the gas, heat and water builders.
        /// </summary>
        private static string GetPrevalue(ObisId obisId, CultureInfo culture)
        {
            // Both 0 and 0xFF count as "no prevalue". For example, F 2 instead yields
            // OBIS_PREVALUE_N with 2.
            if (obisId.F == 0xFF || obisId.F == 0)
                return String.Empty;
            else
                return GetString("OBIS_PREVALUE_N", culture, obisId.F);
        }
        /// <summary>
        /// Exact-value table with a single entry, checked by ToLabel after GetDratevexDvs74Label.
        /// An empty result means the value is not listed.
        /// </summary>
        private static string GetDratevexBabLabel(ObisId obisId, CultureInfo culture)
        {
            // Compares against the full 64-bit value, so only an exact identifier matches.
            switch ((UInt64)obisId) {
                case 1105423507967uL:
                    return GetString("OBIS_DRATEVEX_DVS74_LIST_3_CONFIGURATION", culture);
            }

            return String.Empty;
        }

        /// <summary>
        /// Exact-value table that ToLabel checks before every generic rule. A value added here
        /// therefore overrides the device-ID, masked and per-medium labels for that identifier, but
        /// not the main switch in ToLabel, which runs first.
        /// </summary>
        private static string GetDratevexDvs74Label(ObisId obisId, CultureInfo culture)
        {
            // Every case compares the whole 64-bit value. Several entries reuse keys from the main
            // table, such as OBIS_SECOND_INDEX and OBIS_BM_HARDWARE_VERSION.
            switch ((UInt64)obisId) {
                case 1101091897607u:
                    return GetString("OBIS_DRATEVEX_DVS74_PIN_CODE", culture);

                case 1099512021503u:
                    return GetString("OBIS_DRATEVEX_DVS74_NORMAL_CURRENT", culture);
                case 1099512021759u:
                    return GetString("OBIS_DRATEVEX_DVS74_NORMAL_FREQUENCY", culture);
                case 1099512022015u:
                    return GetString("OBIS_DRATEVEX_DVS74_MAXIMUM_CURRENT", culture);

                case 1099512021247u:
                    return GetString("OBIS_DRATEVEX_DVS74_NORMAL_VOLTAGE", culture);

                case 1105423505663u:
                    return GetString("OBIS_DRATEVEX_DVS74_INFO_PUSH_POWER_ENABLED", culture);
                case 1105423505407u:
                    return GetString("OBIS_DRATEVEX_DVS74_INFO_PUSH_INTERVAL", culture);
                case 1105423504639u:
                    return GetString("OBIS_DRATEVEX_DVS74_INFO_PUSH_SUPPORTED", culture);

                case 1101091897614u:
                    return GetString("OBIS_DRATEVEX_DVS74_INFO_PUSH_ENABLED", culture);

                case 2526347519u:
                    return GetString("OBIS_DRATEVEX_DVS74_LIST_3_CONFIGURATION", culture);

                case 1651960318207u:
                    return GetString("OBIS_SECOND_INDEX", culture);

                case 1099511759359u:
                    return GetString("OBIS_BM_HARDWARE_VERSION", culture);

                case 1101145374975u:
                    return GetString("OBIS_DRATEVEX_DVS74_FATAL_ERROR", culture);

                case 1101122306303u:
                    return GetString("OBIS_DRATEVEX_DVS74_SERVER_ID", culture);

                case 1101128139265u:
                    return GetString("OBIS_DRATEVEX_DVS74_FIRMWARE_CRC", culture);

                case 1610875135u:
                    return GetString("OBIS_DRATEVEX_DVS74_METER_TYPE", culture);
            }

            // Empty signals "not listed" so that ToLabel goes on to the next rule.
            return String.Empty;
        }
    }
}
