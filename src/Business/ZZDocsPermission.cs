/*
 * Holds a StreamContext that callers set and read through Trans; it defines no other behaviour.
 */
namespace Ixlelin.Framework.Business
{
	using Dot.StreamObject;

	public class ZZDocsPermission
	{
		private StreamContext _Trans;
		public StreamContext Trans
		{
			get { return _Trans; }
			set { _Trans = value; }
		}
	}
}
