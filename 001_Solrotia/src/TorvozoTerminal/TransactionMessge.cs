/*
 * Base for the transaction request and response, giving the root tag for a transaction type:
 * credit, debit and void map to their tags, while None or any other value throws.
 * TransactionResponse.getTransactionType maps the same strings back.
 */
using System;
using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class TransactionMessge : XmlMessageHandler
    {
        protected static string getTxnTag(ElectronicPayment.TransactionType txnType)
        {
            switch (txnType)
            {
                case ElectronicPayment.TransactionType.Credit:
                    return "Crdt";

                case ElectronicPayment.TransactionType.Debit:
                    return "Dbt";

                case ElectronicPayment.TransactionType.Void:
                    return TRANSACTIONTYPE_VOID;

                default:
                    throw new Exception("Unexpected transaction type");
            }
        }
    }
}
