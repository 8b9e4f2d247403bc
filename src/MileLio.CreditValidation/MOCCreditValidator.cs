/*
 * Credit validator that only passes its configuration to the CreditValidator base.
 */
using MileLio.Commons.CreditValidations;

namespace MileLio.CreditValidation.MOC
{
    public class MOCCreditValidator : CreditValidator
    {
        public MOCCreditValidator(CreditValidatorConfig config)
            : base(config)
        {
        }
    }
}
