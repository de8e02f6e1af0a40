/*
 * Closes a card batch and records it. With terminal ID 0 it only works in the database: it totals
 * the unbatched, settled payments that have no device (Terminal -1), writes one BatchHistories row
 * and stamps those payments with its ID. With a real terminal ID it loads that terminal's
 * settings, asks the device to close its batch through a dynamic terminal object, and only on
 * response code "1" totals and stamps that terminal's unbatched credit card and EBT payments.
 */
using FreeSql;
using Microsoft.CSharp.RuntimeBinder;
using Payment;
using Payment.Models;
using System;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;

namespace ralnoTia.BLL
{
    /// <summary>
    /// Holds no state; each call reads and writes through the shared MySqlORM.DB connection.
    /// </summary>
    public class BTerminal
    {
        /// <summary>
        /// Close Batch
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        public BatchResponseModel CloseBatch(string userID, uint terminalID)
        {
            // For terminal 0 this stays a fresh model with only BatchId set; otherwise it is
            // replaced by the device's response.
            var batchResponseModel = new BatchResponseModel();
            var myTerminalProfile = new SettingTerminalLists();
            
            // Zero means no physical terminal, so no device is contacted and the payments matched
            // are those stored with Terminal -1.
            if(terminalID == 0)
            {
                var myBatchHistories = new BatchHistories();

                // Matches rows with no batch yet (BatchId 0) and Status 1, across all payment
                // methods.
                var myPayments = MySqlORM.DB
                                            .Select<OrderPayments>()
                                            .Where(o => o.BatchId == 0)
                                            .Where(o => o.Terminal == -1)
                                            .Where(o => o.Status == 1)
                                            .ToList();
                var myOnlinePayments = MySqlORM.DB
                                            .Select<OnlineOrderPayments>()
                                            .Where(o => o.BatchId == 0)
                                            .Where(o => o.Terminal == -1)
                                            .Where(o => o.Status == 1)
                                            .ToList();

                // Throws if userID is null, not numeric or out of uint range, before anything is
                // written.
                myBatchHistories.OperatorId = uint.Parse(userID);
                myBatchHistories.StationId = 0;
                myBatchHistories.TerminalId = 0;
                // Example: order payments Paid 10 and 20 plus one online payment Paid 5 give
                // CreditCard 35 and Transaction 3.
                myBatchHistories.Tips = myPayments.Sum(r => r.Tips) + myOnlinePayments.Sum(r => r.Tips);
                myBatchHistories.CreditCard = myPayments.Sum(r => r.Paid) + myOnlinePayments.Sum(r => r.Paid);
                myBatchHistories.Amount = myPayments.Sum(r => r.ApprovedAmount) + myOnlinePayments.Sum(r => r.ApprovedAmount);
                myBatchHistories.Total = myPayments.Sum(r => r.ApprovedAmount) + myOnlinePayments.Sum(r => r.ApprovedAmount);
                myBatchHistories.Transaction = myPayments.Count() + myOnlinePayments.Count();

                // A row is written even when no payments match, with zero totals; the returned
                // entity supplies the new Id.
                var myBatch = MySqlORM.DB.GetGuidRepository<BatchHistories>().InsertOrUpdate(myBatchHistories);

                batchResponseModel.BatchId = myBatch.Id;

                // Repeats the select filter so the counted rows get the new batch ID; once stamped
                // they no longer match BatchId 0 and are not counted by a later close.
                MySqlORM.DB
                       .Update<OrderPayments>()
                       .Set(o => o.BatchId == myBatch.Id)
                       .Where(o => o.BatchId == 0)
                       .Where(o => o.Terminal == -1)
                       .Where(o => o.Status == 1)
                       .ExecuteAffrows();

                // Online payments are stamped with the same batch ID and counted in the totals above.
                MySqlORM.DB
                      .Update<OnlineOrderPayments>()
                      .Set(o => o.BatchId == myBatch.Id)
                      .Where(o => o.BatchId == 0)
                      .Where(o => o.Terminal == -1)
                      .Where(o => o.Status == 1)
                      .ExecuteAffrows();
            }
            else
            {
                // Get Terminal Profile
                myTerminalProfile = MySqlORM.DB
                                    .Select<SettingTerminalLists>()
                                    .Where(t => t.Id == terminalID)
                                    .ToOne();

                // ToOne yields null when no terminal has this ID.
                if(myTerminalProfile == null)
                {
                    throw new InvalidOperationException("No Terminal Selected!");
                }

                // Model And Terminal Configuration
                var myPaymentModel = new PaymentModel();
                // Connection settings for the device are copied from the stored terminal profile.
                var myTerminalConfig = new TerminalConfigModel();
                
                /** Terminal Configuration **/
                myTerminalConfig.Ip = myTerminalProfile.Ip;
                myTerminalConfig.Port = myTerminalProfile.Port;
                myTerminalConfig.CommunicationType = myTerminalProfile.CommunicationType;
                myTerminalConfig.TimeOut = myTerminalProfile.TimeOut;
                /** END Terminal Configuration **/

                myPaymentModel.config = myTerminalConfig;
                // The same ECR reference number, "1", is sent on every batch close.
                myPaymentModel.ECRRefNum = "1";
                // Manufacturer and Model choose which device implementation getTerminal returns.
                var myTerminalPayment = new TerminalPayment(myPaymentModel, myTerminalProfile.Manufacturer, myTerminalProfile.Model);

                // Get Terminal
                dynamic myTerminal = myTerminalPayment.getTerminal("batch");

                // Close Batch
                batchResponseModel = myTerminal.CloseBatch();

                // Set after the device call, which builds a new model, so the response reports the
                // terminal that was closed.
                batchResponseModel.TerminalId = terminalID;

                // Any other code returns the device response unchanged, with no history row and no
                // payments stamped.
                if(batchResponseModel.ResponseCode == "1")
                {
                    var myBatchHistories = new BatchHistories();
                    // Payment methods 1 and 8 are Credit_Card and EBT in PaymentType.Types; cash
                    // and gift card rows stay unbatched.
                    var myPayments = MySqlORM.DB
                                            .Select<OrderPayments>()
                                            .Where(o => o.BatchId == 0)
                                            .Where(o => o.Terminal == myTerminalProfile.Id)
                                            .Where(o => o.PaymentMethod == 1 || o.PaymentMethod == 8)
                                            .Where(o => o.Status == 1)
                                            .ToList();
                    var myOnlinePayments = MySqlORM.DB
                                            .Select<OnlineOrderPayments>()
                                            .Where(o => o.BatchId == 0)
                                            .Where(o => o.Terminal == myTerminalProfile.Id)
                                            .Where(o => o.PaymentMethod == 1 || o.PaymentMethod == 8)
                                            .Where(o => o.Status == 1)
                                            .ToList();

                    // Only in-store payments are tested, so if only online payments match, nothing
                    // is written and they keep BatchId 0.
                    if (myPayments.Any())
                    {
                        myBatchHistories.OperatorId = uint.Parse(userID);
                        myBatchHistories.StationId = 0;
                        myBatchHistories.TerminalId = myTerminalProfile.Id;
                        myBatchHistories.Tips = myPayments.Sum(r => r.Tips) + myOnlinePayments.Sum(r => r.Tips);
                        myBatchHistories.CreditCard = myPayments.Sum(r => r.Paid) + myOnlinePayments.Sum(r => r.Paid);
                        myBatchHistories.Amount = myPayments.Sum(r => r.ApprovedAmount) + myOnlinePayments.Sum(r => r.ApprovedAmount);
                        myBatchHistories.Total = myPayments.Sum(r => r.ApprovedAmount) + myOnlinePayments.Sum(r => r.ApprovedAmount);
                        myBatchHistories.Transaction = myPayments.Count() + myOnlinePayments.Count();

                        // BatchId is set on the response only when a history row was written.
                        var myBatch = MySqlORM.DB.GetGuidRepository<BatchHistories>().InsertOrUpdate(myBatchHistories);
                        batchResponseModel.BatchId = myBatch.Id;

                        MySqlORM.DB
                               .Update<OrderPayments>()
                               .Set(o => o.BatchId == myBatch.Id)
                               .Where(o => o.BatchId == 0)
                               .Where(o => o.Terminal == myTerminalProfile.Id)
                               .Where(o => o.PaymentMethod == 1 || o.PaymentMethod == 8)
                               .Where(o => o.Status == 1)
                               .ExecuteAffrows();

                        MySqlORM.DB
                              .Update<OnlineOrderPayments>()
                              .Set(o => o.BatchId == myBatch.Id)
                              .Where(o => o.BatchId == 0)
                              .Where(o => o.Terminal == myTerminalProfile.Id)
                              .Where(o => o.PaymentMethod == 1 || o.PaymentMethod == 8)
                              .Where(o => o.Status == 1)
                              .ExecuteAffrows();
                    }
                }
            }

            // In the terminal branch this carries the device's own fields plus TerminalId and,
            // when written, BatchId.
            return batchResponseModel;
        }
    }
}
