/*
 * A CommonUsedWatcher driven by a CheckSumValidationStarter. The validator is passed to the base
 * and also kept here, so that ProcessedFileName can return the validator's own ProcessedFileName.
 */
namespace TalreRix.AgentBLL.IntegrityValidation
{
    using RepositoryBLL.Interfaces;
    using RepositoryBLL.Services;

    public class ChecksumValidationWatcher : CommonUsedWatcher, IWatcher, IFileNameInformer
    {
        private readonly CheckSumValidationStarter _Validator;

        public ChecksumValidationWatcher(string name, 
            CheckSumValidationStarter validator, 
            IErrorManager errorManager,
            int waitTime)
            :
            base(name, validator, errorManager, waitTime)
        {
            _Validator = validator;
        }

        public string ProcessedFileName
        {
            get
            {
                return _Validator.ProcessedFileName;
            }
        }
    }
}
