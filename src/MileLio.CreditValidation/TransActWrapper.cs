/*
 * Credit validator that only passes its configuration to the CreditValidator base and has no other
 * members.
 */
using MileLio.Commons.CreditValidations;

namespace MileLio.CreditValidation.TransAct
{
    public class TransActWrapper : CreditValidator
    {
        public TransActWrapper(CreditValidatorConfig config)
            : base(config)
        {
        }
    }
}
