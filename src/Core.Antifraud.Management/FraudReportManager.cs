/*
 * Keeps fraud reports (a type and value pair with a level) in the antifraud database. Reads skip
 * soft-deleted rows. Create, Update and Delete each also add a snapshot row to FraudReportRequests
 * before saving. Report Ids come from the Id provider, so creating the same type and value again
 * reuses the row and revives it if it was deleted. After a Create is saved, associated identifiers
 * are looked up, and a red or yellow level spreads to those not yet reported. Each of those goes
 * through Create again, so the spreading can continue from every new report.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Core.Antifraud.Management.Contamination;
using Core.Antifraud.Storage;
using Core.Authentication;
using Core.Contracts.Http;
using Core.Extensions;
using Core.Storage.EntityFrameworkCore;
using Core.Storage.EntityFrameworkCore.Http;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Core.Antifraud.Management
{
	public class FraudReportManager : IFraudReportManager
	{
		private readonly IOptions<FraudReportManagerOptions> _options;
		private readonly IAntifraudDbContext _dbContext;
		/// <summary>
		/// Turns type and value into the report Id; Create, Get and CreateOrUpdate all look reports
		/// up by this Id, so equal requisites must give an equal Id.
		/// </summary>
		private readonly IFraudReportIdProvider _idProvider;
		private readonly ICurrentUserResolver _userResolver;
		private readonly IValidator<CreateFraudReportRequest> _createRequestValidator;
		private readonly IValidator<UpdateFraudReportRequest> _updateRequestValidator;
		private readonly IValidator<CreateFraudReportBulkRequest> _bulkCreateValidator;
		private readonly IMapper _mapper;
		private readonly ILogger<FraudReportManager> _logger;
		private readonly IContaminationNetRetriever _netRetriever;

		public FraudReportManager(
			IOptions<FraudReportManagerOptions> options,
			IAntifraudDbContext dbContext,
			IFraudReportIdProvider idProvider,
			ICurrentUserResolver userResolver,
			IValidator<CreateFraudReportRequest> createRequestValidator,
			IValidator<UpdateFraudReportRequest> updateRequestValidator,
			IValidator<CreateFraudReportBulkRequest> bulkCreateValidator,
			IMapper mapper,
			ILogger<FraudReportManager> logger,
			IContaminationNetRetriever netRetriever)
		{
			_options = options;
			_dbContext = dbContext;
			_idProvider = idProvider;
			_userResolver = userResolver;
			_createRequestValidator = createRequestValidator;
			_updateRequestValidator = updateRequestValidator;
			_bulkCreateValidator = bulkCreateValidator;
			_mapper = mapper;
			_logger = logger;
			_netRetriever = netRetriever;
		}


		/// <inheritdoc />
		public async Task<FraudReport> Get(Guid id, CancellationToken ct = default)
		{
			var entity = await _dbContext.FraudReports
				.AsNoTracking()
				.NotDeleted()
				.SingleOrDefaultAsync(x => x.Id == id, ct);
			// Unlike the requisites overload, a missing or soft-deleted report here throws
			// NotFoundException instead of returning null.
			if (entity is null)
				throw new NotFoundException();

			return _mapper.Map<FraudReport>(entity);
		}

		/// <inheritdoc />
		public async Task<FraudReport> Get(FraudReportRequisites requisites, CancellationToken ct = default)
		{
			var id = _idProvider.Get(requisites);

			var entity = await _dbContext.FraudReports
				.AsNoTracking()
				.NotDeleted()
				.SingleOrDefaultAsync(x => x.Id == id, ct);
			if (entity is null)
				return null;

			return _mapper.Map<FraudReport>(entity);
		}

		/// <inheritdoc />
		public async Task<IPageableReadOnlyCollection<FraudReport>> GetPage(GetFraudReportsPageRequest request, CancellationToken ct = default)
		{
			// TotalCount comes from the paging helper over the filtered query, not from the number
			// of mapped items on this page.
			var list = await GetListQueryable(request).ToPageableReadOnlyCollectionAsync(request, ct);
			return new PageableReadOnlyCollection<FraudReport>
			{
				TotalCount = list.TotalCount,
				Items = _mapper
					.Map<IEnumerable<FraudReport>>(list.Items)
					.ToImmutableList()
			};
		}

		/// <inheritdoc />
		public async Task<IReadOnlyCollection<FraudReport>> GetListWithoutPaging(GetFraudReportsPageRequest request, CancellationToken ct = default)
		{
			var items = await GetListQueryable(request).ToListAsync(ct);
			return _mapper
				.Map<IEnumerable<FraudReport>>(items)
				.ToImmutableList();
		}

		/// <inheritdoc />
		public async Task<FraudReport> Create(CreateFraudReportRequest request)
		{
			await _createRequestValidator.ValidateAndThrowAsync(request);

			var id = _idProvider.Get(new FraudReportRequisites(request.Type, request.Value));
			var currentDateTime = DateTime.UtcNow;

			// Not filtered by NotDeleted and tracked, so a soft-deleted row with this Id is found
			// and revived instead of inserting a duplicate key.
			var entity = await _dbContext.FraudReports.SingleOrDefaultAsync(x => x.Id == id);
			if (entity is object)
			{
				// A revived row keeps its original CreatedAt, Type and Value; only the fields set
				// below change.
				entity.DeletedAt = null;
			}
			else
			{
				entity = new StoredFraudReport
				{
					Id = id,
					CreatedAt = currentDateTime,
					Type = request.Type,
					Value = request.Value,
					Description = request.Description,
					Origin = _options.Value.SelfOriginName,
				};

				_dbContext.FraudReports.Add(entity);
			}

			entity.UpdatedAt = currentDateTime;
			// Level is stored normalized, which lets GetListQueryable compare it against a request
			// level normalized the same way.
			entity.Level = request.Level.LowerAndTrimUnwanted();
			entity.Description = request.Description;
			entity.ReporterEmail = _userResolver.CurrentUserEmail;
			entity.Origin = _options.Value.SelfOriginName;

			var requestEntity = _mapper.Map<StoredFraudReportRequest>(entity);
			// The snapshot is mapped from the already-updated entity and then gets its own new Id
			// and timestamp, giving one history row per change.
			requestEntity.Id = Guid.NewGuid();
			requestEntity.CreatedAt = currentDateTime;
			_dbContext.FraudReportRequests.Add(requestEntity);

			// Saved before contamination, so this report and its snapshot stay stored even if
			// contamination later throws.
			await _dbContext.SaveChangesAsync();

			await ContaminateAssociated(new FraudReportRequisites(entity.Type, entity.Value));

			return _mapper.Map<FraudReport>(entity);
		}

		/// <inheritdoc />
		public async Task<FraudReport> CreateOrUpdate(CreateFraudReportRequest request)
		{
			try
			{
				return await Create(request);
			}
			catch (ValidationException)
			{
				// Any ValidationException raised while Create runs, including one from a Create
				// started during contamination, leads here to an update of the Id derived from
				// this request's type and value.
				return await Update(_idProvider.Get(new FraudReportRequisites(request.Type, request.Value)), request);
			}
		}

		/// <inheritdoc />
		public async Task<TotalAndAffectedCountDto> CreateBulk(CreateFraudReportBulkRequest request)
		{
			await _bulkCreateValidator.ValidateAndThrowAsync(request);

			// TotalCount counts every submitted value, while AffectedCount counts only those whose
			// Create returned. For example, 5 values with 2 failures gives Total 5 and Affected 3.
			var result = new TotalAndAffectedCountDto
			{
				TotalCount = (uint) request.Values.Length,
			};

			foreach (var v in request.Values)
			{
				try
				{
					var createRequest = new CreateFraudReportRequest
					{
						Type = request.Type,
						Level = request.Level.LowerAndTrimUnwanted(),
						Description = request.Description,
						Value = v,
					};
					// Each Create saves on its own, so values that succeed before a failure stay
					// stored.
					await Create(createRequest);
					result.AffectedCount++;
				}
				catch (Exception e)
				{
					// The failure is logged and skipped, so one bad value does not stop the rest
					// of the bulk.
					_logger.LogWarning(e, "Failed to create one of the fraud reports in a bulk.");
				}
			}

			return result;
		}

		/// <inheritdoc />
		public async Task<FraudReport> Update(Guid id, UpdateFraudReportRequest request)
		{
			await _updateRequestValidator.ValidateAndThrowAsync(request);

			// Unlike Create, this only sees live rows, so a soft-deleted report gives
			// NotFoundException. Type and Value are never changed, and no contamination runs.
			var entity = await _dbContext.FraudReports
				.NotDeleted()
				.SingleOrDefaultAsync(x => x.Id == id);
			if (entity is null)
				throw new NotFoundException();

			var currentDateTime = DateTime.UtcNow;
			entity.UpdatedAt = currentDateTime;
			entity.Level = request.Level.LowerAndTrimUnwanted();
			entity.Origin = _options.Value.SelfOriginName;
			entity.ReporterEmail = _userResolver.CurrentUserEmail;
			entity.Description = request.Description;

			var requestEntity = _mapper.Map<StoredFraudReportRequest>(entity);
			requestEntity.CreatedAt = currentDateTime;
			requestEntity.Id = Guid.NewGuid();
			_dbContext.FraudReportRequests.Add(requestEntity);

			await _dbContext.SaveChangesAsync();

			return _mapper.Map<FraudReport>(entity);
		}

		/// <inheritdoc />
		public async Task Delete(Guid id)
		{
			var entity = await _dbContext.FraudReports
				.NotDeleted()
				.SingleOrDefaultAsync(x => x.Id == id);
			if (entity is null)
				throw new NotFoundException();

			var currentDateTime = DateTime.UtcNow;
			// Soft delete: the row stays and only DeletedAt marks it, which is why the reads
			// filter with NotDeleted and Create can revive it.
			entity.DeletedAt = currentDateTime;
			entity.UpdatedAt = currentDateTime;
			entity.ReporterEmail = _userResolver.CurrentUserEmail;

			var requestEntity = new StoredFraudReportRequest();
			// The snapshot keeps the deleting user and the DeletedAt time, so the history records
			// who removed the report.
			_mapper.Map(entity, requestEntity);
			requestEntity.Id = Guid.NewGuid();
			requestEntity.CreatedAt = currentDateTime;
			_dbContext.FraudReportRequests.Add(requestEntity);

			await _dbContext.SaveChangesAsync();
		}

		private IQueryable<StoredFraudReport> GetListQueryable(GetFraudReportsPageRequest request)
		{
			var query = _dbContext.FraudReports
				.AsNoTracking()
				.NotDeleted();

			// Each filter applies only when its request field is set; with none set, every live
			// report is returned in the requested sort.
			if (request.Type is object)
				query = query.Where(x => x.Type == request.Type);
			if (!string.IsNullOrWhiteSpace(request.Level))
				query = query.Where(x => x.Level == request.Level.LowerAndTrimUnwanted());
			if (!string.IsNullOrWhiteSpace(request.Value))
				query = query.Where(x => EF.Functions.ILike(x.Value, $"%{request.Value}%"));

			return query.SortWithOptions(request);
		}

		public async Task<bool> Exists(Guid id, CancellationToken ct = default)
		{
			return await _dbContext.FraudReports
				.NotDeleted()
				.AnyAsync(x => x.Id == id, ct);
		}
		
		public async Task<bool> Exists(FraudReportRequisites requisites, CancellationToken ct = default)
		{
			// Matches on Type and Value columns directly instead of the derived Id.
			return await _dbContext.FraudReports
				.NotDeleted()
				.AnyAsync(x => x.Type == requisites.EntityType && x.Value == requisites.Value, ct);
		}

		public async Task<IReadOnlyCollection<(Guid, bool)>> Exists(IReadOnlyCollection<Guid> ids,
			CancellationToken ct = default)
		{
			var exists =
				await _dbContext.FraudReports
					.AsNoTracking()
					.NotDeleted()
					.Where(x => ids.Contains(x.Id))
					.Select(x => ValueTuple.Create(x.Id, true))
					.ToListAsync(ct);

			// Pairs every requested id with its matched row, if any; the flag comes from the
			// matched tuple, and ContaminateAssociated relies on ids with no row coming out as
			// false.
			var results = ids.FullOuterJoin(exists, i => i, e => e.Item1,
				(i, e, k) => (i, e.Item2));

			return results.ToImmutableList();
		}

		public async Task<IReadOnlyCollection<(FraudReportRequisites, bool)>> Exists(
			IReadOnlyCollection<FraudReportRequisites> requisites,
			CancellationToken ct = default)
		{
			var exists =
				await _dbContext.FraudReports
					.AsNoTracking()
					.NotDeleted()
					.Where(x => requisites.Select(r => r.Value).Contains(x.Value))
					.Select(x => ValueTuple.Create(new FraudReportRequisites(x.Type, x.Value), true))
					.ToListAsync(ct);

			// Keeps only found pairs equal to a requested requisites value, which drops rows where
			// only the Value matched.
			var results = requisites.FullOuterJoin(exists.Where(e => requisites.Contains(e.Item1)), i => i, e => e.Item1,
				(i, e, k) => (i, e.Item2));

			return results.ToImmutableList();
		}

		private async Task ContaminateAssociated(FraudReportRequisites requisites)
		{
			// A null level becomes an empty string, which matches neither red nor yellow, so
			// nothing is contaminated.
			var level = await _netRetriever.GetHighestAssociatedLevel(requisites) ?? "";

			level = level.LowerAndTrimUnwanted();

			bool needToContaminate = (level == "red") || (level == "yellow");

			if (!needToContaminate)
				return;

			IReadOnlyCollection<FraudReportRequisites> identifiers =
				await _netRetriever.GetAssociated(requisites);

			// The batch check drops identifiers that already have a live report before any of them
			// are created.
			IEnumerable<FraudReportRequisites> identifiersToSet = (await Exists(identifiers))
				.Where(x => x.Item2 == false)
				.Select(x => x.Item1);

			foreach (FraudReportRequisites identifier in identifiersToSet)
			{
				// Checked again one by one, because earlier Create calls in this loop spread
				// contamination themselves and may already have created this identifier.
				if (await Exists(identifier))
					continue;

				// The new report takes over the source's level, and its Create runs
				// ContaminateAssociated again from this identifier. The description records the
				// source type, value and level.
				await Create(new CreateFraudReportRequest
				{
					Type = identifier.EntityType,
					Value = identifier.Value,
					Description = $"Заражение от {requisites.EntityType} {requisites.Value} (уровень {level}).",
					Level = level
				});
			}
		}
	}
}
