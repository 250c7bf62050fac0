/*
 * Class-level attribute holding one TransactionOption, inherited by subclasses and allowed once
 * per class. The constructor sets the value, and the property lets it be changed later.
 */
namespace Draverix.DataAccess.Transactions {
using System;

/// <summary>
/// Specifies the transaction option of a class.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class TransactionAttribute : Attribute
{
	private TransactionOption _TransactionOption;

	public TransactionOption TransactionOption
	{
		get
		{
			return _TransactionOption;
		}
		set
		{
			_TransactionOption = value;
		}
	}

	public TransactionAttribute(TransactionOption transactionOption)
	{
		this.TransactionOption = transactionOption;
	}
}

}
