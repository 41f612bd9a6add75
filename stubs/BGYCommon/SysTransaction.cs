// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// SysTransaction: one shared Revit Transaction, started, committed and rolled back by static calls.
using Autodesk.Revit.DB;

namespace BGYCommon
{
	public static class SysTransaction
	{
		/// <summary>The transaction last started by TransStart.</summary>
		public static Transaction SysTrans { get; private set; }

		/// <summary>Creates a new transaction with the given name in doc and starts it.</summary>
		public static void TransStart(Document doc, string name)
		{
			SysTrans = new Transaction(doc, name);
			SysTrans.Start();
		}

		/// <summary>Commits the transaction started by TransStart.</summary>
		public static void TransEnd()
		{
			SysTrans.Commit();
		}

		/// <summary>Rolls the transaction back if it is still started; one that has ended is left alone.</summary>
		public static void RollBack()
		{
			if (SysTrans != null && SysTrans.GetStatus() == TransactionStatus.Started)
			{
				SysTrans.RollBack();
			}
		}
	}
}
