/*
 * Update rules: Level must be non-blank and at most 100 characters, and Description non-blank and
 * 3 to 1000 characters. Failures carry the keys "missing", "tooShort" or "tooLong".
 */
using FluentValidation;

namespace Core.Antifraud.Management
{
    public class UpdateFraudReportRequestValidator : AbstractValidator<UpdateFraudReportRequest>
    {
        public UpdateFraudReportRequestValidator()
        {
            RuleFor(x => x.Level).NotEmpty().WithMessage("missing").MinimumLength(1).WithMessage("tooShort").MaximumLength(100).WithMessage("tooLong");
            RuleFor(x => x.Description).NotEmpty().WithMessage("missing").MinimumLength(3).WithMessage("tooShort").MaximumLength(1000).WithMessage("tooLong");
        }
    }
}
