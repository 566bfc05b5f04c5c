/*
 * Computes the next numeric detail ledger code for a ledger kind, reading existing codes through a
 * data context opened for each call.
 */
using System;
using System.Linq;
using MSPOSL2S;
using SeldaVia.BotHelpers;

namespace SeldaVia.Accounting.Helpers
{
    public class AccountingCodeMaker
    {
        public static Int64 GetNextDetailLedgerCodeForDetailLedgerKind(int detailLedgerKindId, int lenOfDetailLedger, int lenOfDetailLedgerKind)
        {
            using (var dc = new MsPosDataClassesDataContext(CommonHelper.GetConnectionString()))
            {
                var detailLedgerKinds =
                    dc.DetailLedgerKind.Where(x => x.Id == detailLedgerKindId);

                // First throws if no kind has this id.
                var detailLedgerKind = detailLedgerKinds.First();

                var dl =
                    dc.DetailLedger.Where(x => x.DetailLedgerKindID == detailLedgerKindId ).OrderByDescending(x => x.Code).Select(x => x.Code);

                Int64 newDlCode;

                if (!dl.Any())
                {
                    // With no ledgers yet, the padded kind code is joined to a padded 1. For
                    // example, kind code 12 with lengths 3 and 6 gives "012" + "001", which
                    // converts to 12001 because the leading zero is dropped.
                    newDlCode =
                        Convert.ToInt64(detailLedgerKind.Code.ToString().PadLeft(lenOfDetailLedgerKind, '0') +
                                  1.ToString().PadLeft(lenOfDetailLedger - lenOfDetailLedgerKind, '0'));
                }
                else
                {
                    // Otherwise the highest existing code plus one is used, so 12007 gives 12008.
                    newDlCode = dl.First()+1;
                }

                return newDlCode;
            }
        }
    }
}
