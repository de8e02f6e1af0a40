using System;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.BLL
{
    /// <summary>
    /// Prints the report of a closed batch: its batch_histories row and the payments stamped with
    /// its id.
    /// </summary>
    public class BPrintBatch
    {
        public static void PrintBatchReport(string batchId, SettingPrinterLists printer)
        {
            uint id = uint.Parse(batchId);
            PaymentBatchModel batch = new PaymentBatchModel();
            batch.Batch = MySqlORM.DB.Select<BatchHistories>().Where(b => b.Id == id).ToOne();
            if (batch.Batch == null) throw new InvalidOperationException("No Batch!");
            batch.PaymentList = MySqlORM.DB.Select<OrderPayments>().Where(p => p.BatchId == id).ToList();
            new CloseBatchTemplate(batch, printer);
        }
    }
}
