/*
 * Exposes HTTP endpoints that create, update, delete, look up and list detail-ledger rows, using a
 * LINQ to SQL data context and AutoMapper to convert between entities and DTOs. Every action does
 * its work inside a try block. On any exception it logs through LogHelper only when
 * ShowClientRequestLogOnServer is set, then rethrows so the caller still sees the original
 * exception. New codes come from AccountingCodeMaker, and merging is done by a stored-procedure
 * call on the context.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using CodeSmith.Data.Linq;
using Dallerel.Helper.HelperClasses;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.DetailLedger;
using Dallerel.Models.Dto.Common;
using Dallerel.Models.Exceptions;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Newtonsoft.Json;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.DetailLedger
{
	/// <summary>
	/// Every route below hangs off this prefix, so GetById/5 is served at
	/// Api/Accounting/DetailLedger/GetById/5.
	/// </summary>
	[RoutePrefix("Api/Accounting/DetailLedger")]
	public class DetailLedgerController : ApiController
	{
		/// <summary>
		/// Shared by every action; entities read through it stay tracked, and SubmitChanges writes
		/// their changed properties back.
		/// </summary>
		private readonly IMsPosDataClassesDataContext _dataContext;
		/// <summary>
		/// Maps entities to DTOs and, on the plain insert path, a DTO to a new entity.
		/// </summary>
		private readonly IMapper _mapper;

		public DetailLedgerController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
		{
			_dataContext = dataContext;
			_mapper = mapper;
		}

		/// <summary>
		/// Upsert: a positive Id updates that row, and an Id of zero or below inserts a new row
		/// built from the whole DTO by the mapper.
		/// </summary>
		[HttpPost]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("CreateOrUpdate")]
		[DynamicFilter]
		[AccountingFilter]
		public DetailLedgerDto CreateOrUpdate([FromBody]DetailLedgerDto entity)
		{
			DetailLedgerDto response;
			try
			{
				// The update is partial. Only non-null strings and a positive Code or kind id
				// overwrite stored values, so a field cannot be cleared to null or set to 0 this
				// way. For example, {Id:7, Title:null, Code:0} changes nothing but still submits.
				if (entity.Id > 0)
				{
					var detailLedger = _dataContext.DetailLedger.FirstOrDefault(x => x.Id == entity.Id);
					if (detailLedger == null)
					{
						throw new NotFoundException("DetailLedger Id not found:" + entity.Id);
					}
					if (entity.Title != null) detailLedger.Title = entity.Title;
					if (entity.Comment != null) detailLedger.Comment = entity.Comment;
					if (entity.LatinTitle != null) detailLedger.LatinTitle = entity.LatinTitle;
					if (entity.Code > 0) detailLedger.Code = entity.Code;
					if (entity.DetailLedgerKindId > 0) detailLedger.DetailLedgerKindID = entity.DetailLedgerKindId;
					// ContinueOnConflict makes LINQ to SQL attempt every pending change and report
					// all concurrency conflicts together instead of stopping at the first.
					_dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
					// The response is mapped from the stored row, so fields the caller left null
					// come back with the values the row keeps.
					response = _mapper.Map<DetailLedgerDto>(detailLedger);
				}
				else
				{
					var model = _mapper.Map<MSPOSL2S.DetailLedger>(entity);
					_dataContext.DetailLedger.InsertOnSubmit(model);
					_dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
					// The DTO is mapped from the entity after SubmitChanges, so it carries
					// whatever values the context wrote back on insert.
					response = _mapper.Map<DetailLedgerDto>(model);
				}

			}
			catch (Exception e)
			{
				// The bare throw rethrows the same exception with its stack trace; logging is
				// optional and never swallows the error.
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("CreateOrUpdate", e);
				throw;
			}
			return response;
		}

		/// <summary>
		/// Same update path as CreateOrUpdate, but inserts build the entity by hand and can
		/// generate the Code.
		/// </summary>
		[HttpPost]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("CreateOrUpdateByLength")]
		[DynamicFilter]
		[AccountingFilter]
		public DetailLedgerDto CreateOrUpdateByLength([FromBody]CreateOrUpdateDetailLedgerDto entity)
		{
			DetailLedgerDto response;
			try
			{
				if (entity.Id > 0)
				{
					var detailLedger = _dataContext.DetailLedger.FirstOrDefault(x => x.Id == entity.Id);
					if (detailLedger == null)
					{
						throw new NotFoundException("DetailLedger Id not found:" + entity.Id);
					}
					if (entity.Title != null) detailLedger.Title = entity.Title;
					if (entity.Comment != null) detailLedger.Comment = entity.Comment;
					if (entity.LatinTitle != null) detailLedger.LatinTitle = entity.LatinTitle;
					if (entity.Code > 0) detailLedger.Code = entity.Code;
					if (entity.DetailLedgerKindId > 0) detailLedger.DetailLedgerKindID = entity.DetailLedgerKindId;
					_dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
					// As in CreateOrUpdate, the response mirrors the saved row.
					response = _mapper.Map<DetailLedgerDto>(detailLedger);
				}
				else
				{
					// Only Active (forced true), Code, kind and Title are set here, so Comment and
					// LatinTitle from the DTO are not stored on insert.
					var model = new MSPOSL2S.DetailLedger()
					{
						Active = true,
						Code = entity.Code,
						DetailLedgerKindID = entity.DetailLedgerKindId,
						Title = entity.Title
					};
					// A Code of 0 asks for a generated code for the kind, using the two requested
					// lengths; a negative Code is stored unchanged.
					if (model.Code == 0)
						model.Code = Helpers.AccountingCodeMaker.GetNextDetailLedgerCodeForDetailLedgerKind(
							entity.DetailLedgerKindId,
							entity.DetailLedgerLength,
							entity.DetailLedgerKindLength);
					_dataContext.DetailLedger.InsertOnSubmit(model);
					_dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
					response = _mapper.Map<DetailLedgerDto>(model);
				}
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("CreateOrUpdateByLength", e);
				throw;
			}
			return response;
		}

		[HttpDelete]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("DeleteById/{id}")]
		[DynamicFilter]
		[AccountingFilter]
		public IHttpActionResult DeleteById(int id)
		{
			IHttpActionResult response;
			try
			{
				// The query is deferred: Any runs it once to check existence, then
				// DeleteAllOnSubmit enumerates it again and marks every row with this Id for
				// deletion.
				var detailLedgers = _dataContext.DetailLedger.Where(x => x.Id == id);
				if (!detailLedgers.Any())
					throw new NotFoundException($"DetailLedger Id:{id} not found!");
				_dataContext.DetailLedger.DeleteAllOnSubmit(detailLedgers);
				_dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
				response = Ok();
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("DeleteById", e);
				throw;
			}
			return response;
		}

		/// <summary>
		/// Looks up by business Code rather than Id; Include asks for the related DetailLedgerKind
		/// to be loaded with the row so the mapper can read it.
		/// </summary>
		[HttpGet]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("GetByCode/{code}")]
		[DynamicFilter]
		[AccountingFilter]
		public DetailLedgerDto GetByCode(long code)
		{
			DetailLedgerDto response;
			try
			{
				var detailLedger = _dataContext.DetailLedger
					.Include(x => x.DetailLedgerKind)
					.FirstOrDefault(x => x.Code == code);
				if (detailLedger == null)
				{
					throw new NotFoundException("DetailLedger Code not found:" + code);
				}

				response = _mapper.Map<DetailLedgerDto>(detailLedger);
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("GetById", e);
				throw;
			}
			return response;
		}

		/// <summary>
		/// Same as GetByCode but keyed on the primary Id.
		/// </summary>
		[HttpGet]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("GetById/{id}")]
		[DynamicFilter]
		[AccountingFilter]
		public DetailLedgerDto GetById(int id)
		{
			DetailLedgerDto response;
			try
			{
				var detailLedger = _dataContext.DetailLedger
					.Include(x => x.DetailLedgerKind)
					.FirstOrDefault(x => x.Id == id);
				if (detailLedger == null)
				{
					throw new NotFoundException("DetailLedger Id not found:" + id);
				}

				response = _mapper.Map<DetailLedgerDto>(detailLedger);
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("GetById", e);
				throw;
			}
			return response;
		}

		[HttpPost]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("GetByFilter")]
		[DynamicFilter]
		[AccountingFilter]
		public List<DetailLedgerDto> GetByFilter([FromBody]DetailLedgerGetByFilterDto dto)
		{
			List<DetailLedgerDto> response;
			try
			{
				// Declared as IEnumerable, so the Where calls below are LINQ to Objects. All rows
				// with their kinds are fetched, then filtered in memory.
				IEnumerable<MSPOSL2S.DetailLedger> detailLedgers =
					_dataContext.DetailLedger.Include(x => x.DetailLedgerKind);

				// Filters only when Active is exactly true; null and false both return every row.
				// A row whose Active is null counts as active, so with Active true, null and true
				// rows pass and only false rows drop.
				if (dto.Active is true)
					detailLedgers = detailLedgers.Where(x => !x.Active.HasValue || x.Active.HasValue && x.Active.Value); // default is active

				if (dto.DetailLedgerKindId.HasValue)
					detailLedgers = detailLedgers.Where(x => x.DetailLedgerKindID == dto.DetailLedgerKindId.Value);

				// Exact title match; a null or empty Title skips this filter.
				if (!string.IsNullOrEmpty(dto.Title))
				{
					detailLedgers = detailLedgers.Where(x => x.Title == dto.Title);
				}

				// Mapping enumerates the sequence, which is when the query and the in-memory
				// filters actually run.
				response = _mapper.Map<List<DetailLedgerDto>>(detailLedgers);
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("GetByFilter", e);
				throw;
			}
			return response;
		}

		/// <summary>
		/// Finds rows whose kind is linked to the given sub-ledger at the given detail level,
		/// through the SubLedgerDetailLedgerKind link table.
		/// </summary>
		[HttpGet]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("GetBySubLedgerId/{subLedgerId}/{detailLevelKind}")]
		[DynamicFilter]
		[AccountingFilter]
		public List<DetailLedgerDto> GetBySubLedgerId(int subLedgerId, int detailLevelKind)
		{
			try
			{
				// ExecuteQuery turns {0} and {1} into SQL parameters instead of splicing the
				// values into the text, and materialises each row as a DetailLedger.
				var detailLedgers = _dataContext.ExecuteQuery(typeof(MSPOSL2S.DetailLedger),
					@"SELECT * FROM Accounting.DetailLedger AS dl
WHERE dl.DetailLedgerKindID IN (SELECT sldlk.DetailLedgerKindID FROM Accounting.SubLedgerDetailLedgerKind AS sldlk
WHERE sldlk.SubLedgerID={0} AND sldlk.DetailLevelKind={1})", subLedgerId, detailLevelKind)
					.Cast<MSPOSL2S.DetailLedger>().ToList();
				// An empty result is reported as NotFoundException rather than as an empty list.
				if (!detailLedgers.Any())
				{
					throw new NotFoundException($"no detailLedger found with SubLedgerId:{subLedgerId} & DetailLevelKind:{detailLevelKind}");
				}

				return _mapper.Map<List<DetailLedgerDto>>(detailLedgers);
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("GetBySubLedgerId", e);
				throw;
			}
		}

		/// <summary>
		/// Same as GetBySubLedgerId, but the sub-ledger is matched by its Code through a join on
		/// Accounting.SubLedger.
		/// </summary>
		[HttpGet]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("GetBySubLedgerCode/{subLedgerCode}/{detailLevelKind}")]
		[DynamicFilter]
		[AccountingFilter]
		public List<DetailLedgerDto> GetBySubLedgerCode(int subLedgerCode, int detailLevelKind)
		{
			try
			{
				var detailLedgers = _dataContext.ExecuteQuery(typeof(MSPOSL2S.DetailLedger),
						@"SELECT * FROM Accounting.DetailLedger AS dl
WHERE dl.DetailLedgerKindID IN (SELECT sldlk.DetailLedgerKindID FROM Accounting.SubLedgerDetailLedgerKind AS sldlk
JOIN Accounting.SubLedger AS sl ON sl.ID = sldlk.SubLedgerID
WHERE sl.Code={0} AND sldlk.DetailLevelKind={1})", subLedgerCode, detailLevelKind)
					.Cast<MSPOSL2S.DetailLedger>()
					.ToList();
				if (!detailLedgers.Any())
				{
					throw new NotFoundException($"no detailLedger found with subLedgerCode:{subLedgerCode} & DetailLevelKind:{detailLevelKind}");
				}

				return _mapper.Map<List<DetailLedgerDto>>(detailLedgers);
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("GetBySubLedgerCode", e);
				throw;
			}
		}

		/// <summary>
		/// Returns the first row whose Title contains the given text; with several matches, which
		/// one comes back is not fixed by any ordering.
		/// </summary>
		[HttpPost]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("GetByTitle")]
		[DynamicFilter]
		[AccountingFilter]
		public DetailLedgerDto GetByTitle([FromBody]GetByTitleDto dto)
		{
			DetailLedgerDto response;
			try
			{
				// An empty or null title is rejected up front, because Contains with an empty
				// string would match every row.
				if (string.IsNullOrEmpty(dto.Title)) throw new NotFoundException("DetailLedger Title not found:" + dto.Title);
				// Contains is a substring test, so "Cash" also matches "Petty Cash".
				var detailLedger = _dataContext.DetailLedger.FirstOrDefault(x => x.Title.Contains(dto.Title));
				if (detailLedger != null)
				{
					response = _mapper.Map<DetailLedgerDto>(detailLedger);
				}
				else
				{
					throw new NotFoundException("DetailLedger Title not found:" + dto.Title);
				}
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("GetByTitle", e);
				throw;
			}
			return response;
		}

		/// <summary>
		/// Returns the whole list as JSON, compressed by CompressHelper and encoded as one Base64
		/// string, which the client must decode and unzip.
		/// </summary>
		[HttpGet]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("GetListOfAllZip64/{justActive}")]
		[DynamicFilter]
		[AccountingFilter]
		public string GetListOfAllZip64(bool justActive)
		{
			string zipToBase64;
			try
			{
				IEnumerable<MSPOSL2S.DetailLedger> detailLedgers = _dataContext.DetailLedger.Include(x => x.DetailLedgerKind);
				// Uses the same active rule as GetByFilter: a null Active counts as active, and
				// the filter runs in memory.
				if (justActive)
					detailLedgers = detailLedgers.Where(x => !x.Active.HasValue || x.Active.HasValue && x.Active.Value); // default is active

				var response = _mapper.Map<List<DetailLedgerDto>>(detailLedgers.ToList());
				zipToBase64 = CompressHelper.ZipToBase64(JsonConvert.SerializeObject(response));
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("GetListOfAll", e);
				throw;
			}
			return zipToBase64;
		}

		/// <summary>
		/// Returns the code the generator would give for the kind and lengths; this action itself
		/// writes nothing.
		/// </summary>
		[HttpPost]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("GetNextDetailLedgerCodeOfDetailLedgerKind")]
		[DynamicFilter]
		[AccountingFilter]
		public long GetNextDetailLedgerCodeOfDetailLedgerKind([FromBody]GetNextDetailLedgerCodeOfDetailLedgerKindDto dto)
		{
			try
			{
				return Helpers.AccountingCodeMaker.GetNextDetailLedgerCodeForDetailLedgerKind(dto.DetailLedgerKindId,
					dto.DetailLedgerLength, dto.DetailLedgerKindLength);
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("GetNextDetailLedgerCodeOfDetailLedgerKind", e);
				throw;
			}
		}

		/// <summary>
		/// Merges two detail ledgers through a stored procedure and returns the procedure's integer
		/// result.
		/// </summary>
		[HttpGet]
		[SwaggerOperation(Tags = new[] { "Accounting / DetailLedger" })]
		[Route("MergeDetailLedgers/{main}/{dup}")]
		[DynamicFilter]
		[AccountingFilter]
		public int MergeDetailLedgers(int main, int dup)
		{
			try
			{
				// The arguments go in as dup then main, the reverse of their order in the route.
				return _dataContext.UspDetailLedgerMerging(dup, main);
			}
			catch (Exception e)
			{
				if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
					LogHelper.Instance.GetSmartSession("DetailLedgerController").LogException("MergeDetailLedgers", e);
				throw;
			}
		}
	}
}
