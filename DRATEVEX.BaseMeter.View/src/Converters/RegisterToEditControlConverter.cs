using System;
using System.Globalization;
using System.Windows.Data;
using DRATEVEX.BaseMeter.View.RegisterEditControls;
using SOLSALIA.Metering.LMN.BaseMeter;
using SOLSALIA.Metering.LMN.BaseMeter.Utils;
using SOLSALIA.Metering.Obis;

namespace DRATEVEX.BaseMeter.View.Converters
{
    /// <summary>
    /// Converts a Register to an edit control.
    /// </summary>
    public class RegisterToEditControlConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">
        /// The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other input, including null, falls through and yields no control.
            if (value is RegisterValue register)
            {
                // Registers in the file-transfer or webservice category, or with one of these
                // listed ids, get an action control; every other register gets none.
                if (register.Category == RegisterCategory.FileTransfer ||
                    register.Category == RegisterCategory.Webservice ||
                    register.Id == RegisterIds.MeterCertificate ||
                    register.Id == RegisterIds.SmartMeterGatewayCertificate ||
                    register.Id == RegisterIds.PublicKeySignature ||
                    register.Id == VendorSpecificRegisterIds.ManufacturerSerialNumber ||
                    register.Id == VendorSpecificRegisterIds.ManufacturerSerialNumberPlugin ||
                    register.Id == RegisterIds.DeviceId ||
                    register.Id == RegisterIds.HardwareVersion ||
                    register.Id == RegisterIds.MeterType ||
                    register.Id == RegisterIds.VendorId ||
                    register.Id == RegisterIds.HistoricConsumptionDay ||
                    register.Id == RegisterIds.HistoricConsumptionUser)
                {
                    // A new control is built on each conversion, so a rebinding replaces the
                    // previous instance.
                    return new RegisterActionsControl(register);
                }
            }

            // Returning null leaves the bound content empty.
            return null;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so this converter only suits one-way bindings.
            throw new NotImplementedException();
        }
    }
}
