/*
 * Abstract base for credit validators that stores the constructor's configuration in the read-only
 * Config.
 */
namespace MileLio.Commons.CreditValidations
{
    public abstract class CreditValidator
    {
        protected CreditValidator(CreditValidatorConfig config)
        {
            Config = config;
        }
        public CreditValidatorConfig Config { get; }
    }
}
