using System;

namespace Fenratro.Resource
{
	/// <summary>
	/// Exception thrown when a resource could not be found.
	/// </summary>
	[Serializable]
	public class ResourceNotFoundException : Exception
	{
		/// <summary>
		/// Overridden so the message always names the missing resource.
		/// </summary>
		public override string Message
		{
			get
			{
				return "找不到資源檔 " + m_ResourceName;
			}
		}

		public ResourceNotFoundException(string resourceName)
		{
			m_ResourceName = resourceName;
		}

		private string m_ResourceName; // The Resource that could not be found.
	}
}
