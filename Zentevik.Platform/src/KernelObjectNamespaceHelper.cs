/*
 * Prefixes a kernel object name for the requested scope: Global turns X into Global\X, while
 * Default and any other value leave the name unchanged.
 */
using System;


namespace Zentevik.Platform
{
	public static class KernelObjectNamespaceHelper
	{
		private const String Global = "Global";
		public static String ApplyNamespace(SingletonContexts kernelObjectNamespace, String kernelObjectName)
		{
			if (kernelObjectNamespace == SingletonContexts.Default)
				return kernelObjectName;
			if (kernelObjectNamespace == SingletonContexts.Global)
				return StringHelper.Format("{0}\\{1}", Global, kernelObjectName);
			return kernelObjectName;
		}
	}
}
