using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	public partial class BaseMeterDevice
	{
		private Task<Stream> ConnectTls(ConnectParams connectParams, CancellationToken token) {
			throw new NotSupportedException();
		}
	}
}
