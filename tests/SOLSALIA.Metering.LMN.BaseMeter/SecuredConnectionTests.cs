/*
 * Tests the TLS and symmetric connection paths of BaseMeterDevice against the simulated meter from
 * LmnTestBase. NewCertificate makes throwaway P-256 identities. The tests check three things: a
 * TLS connection needs an accepting ServerCertificateValidationCallback, WriteInitialCertsAsync
 * over a symmetric connection installs the meter and gateway identities, and the blocking
 * IBaseMeter calls behave correctly around connect, disconnect and a silent meter.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using SOLSALIA.Metering.LMN.BaseMeter;
using Xunit;

namespace Tests.LmnBaseMeter
{
    public class SecuredConnectionTests : LmnTestBase
    {
        /// <summary>
        /// Returns the DER certificate and PKCS#8 private key of a self-signed P-256 certificate.
        /// It is valid from a day ago to a day ahead, so small clock differences do not make it
        /// invalid.
        /// </summary>
        private static (byte[] Certificate, byte[] Key) NewCertificate(string name)
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256);
            return (request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)).RawData, key.ExportPkcs8PrivateKey());
        }

        [Fact]
        public async Task TlsConnectReadsRegisters()
        {
            var device = await Start();
            var client = NewCertificate("client");
            // Without a validation callback, the connection fails.
            Assert.False(await device.ConnectTlsSmlAsync(client.Certificate, client.Key).WaitAsync(Wait));

            byte[] shownCertificate = null;
            // The callback receives the meter's chain, whose first element is the meter's own
            // certificate.
            device.ServerCertificateValidationCallback += chain => { shownCertificate = chain[0].GetRawCertData(); return true; };

            Assert.True(await device.ConnectTlsSmlAsync(client.Certificate, client.Key).WaitAsync(Wait));
            Assert.Equal(Meter.MeterCertificate, shownCertificate);
            Assert.Equal("12345.6 WattHour", (await device.ReadRegisterAsync(RegisterIds.ActiveEnergyPlus)).ToString());
            Assert.Equal(ResultCode.Ok, await device.WriteRegisterAsync(RegisterIds.ImpulseConstant, (byte)3));
            Assert.Equal(3UL, Meter.Registers[RegisterIds.ImpulseConstant]);

            // The delegate now has two handlers. A multicast delegate returns the last handler's
            // result, so this false decides and the connection fails.
            device.ServerCertificateValidationCallback += chain => false;
            Assert.False(await device.ConnectTlsSmlAsync(client.Certificate, client.Key).WaitAsync(Wait));
        }

        [Fact]
        public async Task WriteInitialCertsSetsTheTlsIdentities()
        {
            var device = await Start();
            var meterIdentity = NewCertificate("meter");
            var gateway = NewCertificate("gateway");

            // The certificates are written over a symmetric connection, which is opened here
            // first.
            Assert.True(await Task.Run(() => device.ConnectSym(10)));
            // A key other than MeterKey is refused.
            Assert.False(await device.WriteInitialCertsAsync(meterIdentity.Certificate, meterIdentity.Key, gateway.Certificate, new byte[16]).WaitAsync(Wait));
            Assert.True(await device.WriteInitialCertsAsync(meterIdentity.Certificate, meterIdentity.Key, gateway.Certificate, MeterKey).WaitAsync(Wait));
            Assert.Equal(gateway.Certificate, Meter.GatewayCertificate);

            byte[] shownCertificate = null;
            device.ServerCertificateValidationCallback += chain => { shownCertificate = chain[0].GetRawCertData(); return true; };
            var other = NewCertificate("other");
            // After the write, only the gateway certificate is accepted as a client identity.
            Assert.False(await device.ConnectTlsSmlAsync(other.Certificate, other.Key).WaitAsync(Wait));
            Assert.True(await device.ConnectTlsSmlAsync(gateway.Certificate, gateway.Key).WaitAsync(Wait));
            // The meter now presents the identity written to it.
            Assert.Equal(meterIdentity.Certificate, shownCertificate);
            Assert.Equal(ResultCode.Ok, (await device.ReadRegisterAsync(RegisterIds.ActiveEnergyPlus)).ResultCode);
        }

        [Fact]
        public async Task BaseMeterCalls()
        {
            IBaseMeter meter = await Start();
            // The IBaseMeter calls block, so they run on a pool thread.
            await Task.Run(() =>
            {
                Assert.True(meter.ConnectSml(10));
                Assert.True(meter.Connected);
                Assert.Equal("-1500 Watt", meter.ReadRegister(RegisterIds.CurrentActivePower, 10).ToString());
                Assert.Equal(2, meter.ReadRegisters(new[] { RegisterIds.ActiveEnergyPlus, RegisterIds.CurrentActivePower }, 10).Count(v => v.ResultCode == ResultCode.Ok));

                var raw = meter.ReadRegistersRaw(RegisterIds.ActiveEnergyPlus, RegisterIds.VoltageL1);
                Assert.Equal(123456UL, raw[0]);
                // A register the meter does not know gives null in the raw result.
                Assert.Null(raw[1]);

                Assert.Equal(ResultCode.Ok, meter.WriteRegister(new MeterValue((byte)4, RegisterIds.ImpulseConstant), 10));
                Assert.Equal(4UL, meter.ReadRegister(RegisterIds.ImpulseConstant).GetAsULong());
                // The raw write takes the value as is, so 200 is stored and read back unchanged.
                Assert.Equal(ResultCode.Ok, meter.WriteRegisterRaw(RegisterIds.ImpulseConstant, (byte)200));
                Assert.Equal(200UL, meter.ReadRegistersRaw(RegisterIds.ImpulseConstant)[0]);

                meter.Disconnect(10);
                Assert.False(meter.Connected);
                // After Disconnect, reads return NotConnected instead of throwing.
                Assert.Equal(ResultCode.NotConnected, meter.ReadRegister(RegisterIds.ActiveEnergyPlus).ResultCode);
                Assert.All(meter.ReadRegisters(new[] { RegisterIds.ActiveEnergyPlus, RegisterIds.CurrentActivePower }), v => Assert.Equal(ResultCode.NotConnected, v.ResultCode));

                Meter.Answering = false;
                // With the meter silent, connecting fails and a read returns a non-Ok result; the
                // test does not fix which code.
                Assert.False(meter.ConnectSml(2));
                Assert.NotEqual(ResultCode.Ok, meter.ReadRegister(RegisterIds.ActiveEnergyPlus, 2).ResultCode);
            });
        }
    }
}
