/*
 * Checks a bulk fraud report request before it is stored. The value list must be non-empty, and
 * each value must be 1–100 characters long. No value may already exist among the non-deleted
 * reports of the same type. The level must be 1–100 characters, the description 3–1000, and the
 * type must be set and not Unknown.
 */
namespace Core.Antifraud.Management
{
    using System.Linq;
    using Core.Antifraud.Storage;
    using FluentValidation;
    using Microsoft.EntityFrameworkCore;

    using Core.Storage.EntityFrameworkCore;

    public class CreateFraudReportBulkRequestValidator : AbstractValidator<CreateFraudReportBulkRequest>
    {
        public CreateFraudReportBulkRequestValidator(
            IAntifraudDbContext dbContext)
        {
            RuleFor(o => o.Values).NotEmpty().WithMessage("missing");
            RuleForEach(o => o.Values).NotEmpty().WithMessage("missing")
                .MinimumLength(1).WithMessage("tooShort")
                .MaximumLength(100).WithMessage("tooLong");
            // Issues one database query per value, matching it against non-deleted reports of the
            // request's type; any match fails that element with "duplicate".
            RuleForEach(o => o.Values)
                .MustAsync(async (o, p, ct) => !await dbContext.FraudReports.NotDeleted().AnyAsync(b => b.Value == p && b.Type == o.Type, ct)).WithMessage("duplicate");
            RuleFor(o => o.Level).NotEmpty().WithMessage("missing")
                .MinimumLength(1).WithMessage("tooShort")
                .MaximumLength(100).WithMessage("tooLong");
            RuleFor(o => o.Description).NotEmpty().WithMessage("missing")
                .MinimumLength(3).WithMessage("tooShort")
                .MaximumLength(1000).WithMessage("tooLong");
            // NotEmpty on an enum rejects its default value, so an unset type is reported as
            // "missing" separately from the explicit Unknown check.
            RuleFor(o => o.Type).NotEmpty().WithMessage("missing").NotEqual(FraudReportEntityType.Unknown).WithMessage("invalid");
        }
    }
}
