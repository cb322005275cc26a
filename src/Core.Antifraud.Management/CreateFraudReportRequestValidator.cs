/*
 * Checks a single fraud report creation against one async rule and several synchronous rules. The
 * async rule rejects a type and value pair that matches any non-deleted stored report. The
 * synchronous rules require the value and level to be 1–100 characters, the description 3–1000,
 * and the type to be set and not Unknown.
 */
namespace Core.Antifraud.Management
{
    using System.Linq;
    using Core.Antifraud.Storage;
    using FluentValidation;
    using Microsoft.EntityFrameworkCore;

    using Core.Storage.EntityFrameworkCore;

    public class CreateFraudReportRequestValidator : AbstractValidator<CreateFraudReportRequest>
    {
        public CreateFraudReportRequestValidator(
            IAntifraudDbContext dbContext)
        {
            // Projects Type and Value together so a single async rule can query stored reports by
            // both at once; a match fails with "duplicate".
            RuleFor(o => new { o.Type, o.Value })
                .MustAsync(
                    async (o, ct) => !await dbContext.FraudReports.NotDeleted().AnyAsync(b => b.Value == o.Value && b.Type == o.Type, ct))
                .WithMessage("duplicate");
            RuleFor(o => o.Value).NotEmpty().WithMessage("missing")
                .MinimumLength(1).WithMessage("tooShort")
                .MaximumLength(100).WithMessage("tooLong");
            RuleFor(o => o.Level).NotEmpty().WithMessage("missing")
                .MinimumLength(1).WithMessage("tooShort")
                .MaximumLength(100).WithMessage("tooLong");
            RuleFor(o => o.Description).NotEmpty().WithMessage("missing")
                .MinimumLength(3).WithMessage("tooShort")
                .MaximumLength(1000).WithMessage("tooLong");
            // An unset type fails NotEmpty as "missing", while an explicit Unknown fails as
            // "invalid".
            RuleFor(o => o.Type).NotEmpty().WithMessage("missing").NotEqual(FraudReportEntityType.Unknown).WithMessage("invalid");
        }
    }
}
