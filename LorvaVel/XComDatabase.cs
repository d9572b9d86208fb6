/*
 * Commit and Rollback send a commit or rollback request over an XCom connection and wait for the
 * server's verdict; both hand over to FinaliseTransactions and differ only in the action code. On
 * first use it locates two net objects, a function object and a DBM object linked to it, sends
 * their definition records and caches them in fields, so later calls only send activations. Each
 * call then sends both activations and the commit or rollback command, sends the transaction and
 * reads replies until a terminating record. It throws XComCommitRollbackException unless the last
 * return code it read is "OK".
 */
namespace LorvaVel
{
    internal class XComDatabase
    {
        /// <summary>
        /// Cached function net object, null until the first FinaliseTransactions call locates it;
        /// its ObjectId and Sequence name and link the DBM object.
        /// </summary>
        private XComNetObject m_FunctionNetObjectCommit;
        /// <summary>
        /// Cached DBM net object, located after and linked to the function object; also null until
        /// first use.
        /// </summary>
        private XComNetObject m_DbmNetObjectCommit;
        private MultilingualString m_Strings;
        private Logger m_Log;

        #region Public methods

        /// <summary>
        /// Both net objects start null, so the first commit or rollback defines them on the
        /// connection.
        /// </summary>
        public XComDatabase(MultilingualString strings, Logger log)
        {
            m_FunctionNetObjectCommit = null;
            m_DbmNetObjectCommit = null;
            m_Strings = strings;
            m_Log = log;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Commit passes action 30 and Rollback passes 90; besides the DBM definition record,
        /// action only picks the command byte sent below.
        /// </summary>
        private void FinaliseTransactions(bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, string logStampFunctionName)
        {
            bool isCreated = false;

            object[] parameters01 = { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDatabase::FinaliseTransactions", "Started", parameters01);

            // The definition steps run once per instance; later calls find the field set and go
            // straight to activation.
            if (m_FunctionNetObjectCommit == null)
            {
                // Yields the name "LOpnCmtRlb.35.0.0.0".
                string fullNameFunction = string.Format("{0}.{1}.0.{2}.0", "LOpnCmtRlb", (short)35, (short)0);
                XComNetObject netObjectFunction = netObjectManager.LocateNetObjectByName(35, fullNameFunction, 0, 0, 0, ref isCreated);
                m_FunctionNetObjectCommit = netObjectFunction;
                XComRecordNetObjectFunction recordNetObjectFunction = new XComRecordNetObjectFunction(m_FunctionNetObjectCommit.ObjectId, netObjectFunction.LinkedObjectId, fullNameFunction, logStampFunctionName, false, 1, false, m_Strings, m_Log);
                recordNetObjectFunction.BufferRecord(connected, connectionType, dataConversion);
                comms.SendRecord(connected, recordNetObjectFunction);
            }

            if (m_DbmNetObjectCommit == null)
            {
                // This block must follow the one above, because both the name and the link use the
                // function object's ObjectId and Sequence; for example ObjectId 12 yields
                // "12.LOpnCmtRlb.37.0.0.0".
                string fullNameCommitRollback = string.Format("{0}.{1}.{2}.{3}.0.0", m_FunctionNetObjectCommit.ObjectId, "LOpnCmtRlb", (short)37, (short)0);
                XComNetObject netObjectCommitRollback = netObjectManager.LocateNetObjectByName(37, fullNameCommitRollback, 0, m_FunctionNetObjectCommit.ObjectId, m_FunctionNetObjectCommit.Sequence, ref isCreated);
                m_DbmNetObjectCommit = netObjectCommitRollback;
                XComRecordNetObjectDbm recordNetObjectCommitRollback= XComRecordNetObjectDbm.CreateInstanceForCommitOrRollback(m_DbmNetObjectCommit.ObjectId, netObjectCommitRollback.LinkedObjectId, fullNameCommitRollback, action, 0, m_Strings, m_Log);
                recordNetObjectCommitRollback.BufferRecord(connected, connectionType, dataConversion);
                comms.SendRecord(connected, recordNetObjectCommitRollback);
            }

            // Activations are sent on every call, function object first, then DBM object, from the
            // cached ids with Sequence narrowed to short.
            XComRecordActivate recordActivateFunction = new XComRecordActivate(67, m_FunctionNetObjectCommit.ObjectId, (short)m_FunctionNetObjectCommit.Sequence, m_Strings, m_Log);
            recordActivateFunction.BufferRecord(connected, connectionType, dataConversion);
            comms.SendRecord(connected, recordActivateFunction);

            XComRecordActivate recordActivateDbm = new XComRecordActivate(68, m_DbmNetObjectCommit.ObjectId, (short)m_DbmNetObjectCommit.Sequence, m_Strings, m_Log);
            recordActivateDbm.BufferRecord(connected, connectionType, dataConversion);
            comms.SendRecord(connected, recordActivateDbm);

            // Example: Rollback passes 90 and sends 19; Commit passes 30 and sends 18.
            byte command = (byte)((action == 90) ? 19 : 18);
            XComRecord recordCommitRollback = new XComRecord(command, 3, m_Strings, m_Log);
            recordCommitRollback.BufferRecord(connected, connectionType, dataConversion);
            comms.SendRecord(connected, recordCommitRollback);

            // Replies are read only after the transaction has been sent.
            comms.SendTransaction(connected, connectionType, dataConversion);

            XComRecord recordCommand = new XComRecord(m_Strings, m_Log);
            // Starts as failure, so the call throws unless a 71 or 16 reply reports "OK"; when
            // several arrive, the last one decides.
            bool failedDbm = true;
            bool peeking = true;
            while (peeking)
            {
                object[] parameters02 = { };
                m_Log.Log(LogLevel.Debug, "LorvaVel::XComDatabase::FinaliseTransactions", "Peeking Started", parameters02);
                // Passing true peeks at the next command byte without consuming it; each case then
                // reads the whole record with false.
                byte doneCommand = comms.ReceiveRecord(connected, true,recordCommand);
                object[] parameters03 = { doneCommand };
                m_Log.Log(LogLevel.Debug, "LorvaVel::XComDatabase::FinaliseTransactions", "Peeking Ended <{0}>", parameters03);

                switch (doneCommand)
                {
                    case 71:
                        {
                            XComRecordIOModuleResponse recordIOModuleResponse = new XComRecordIOModuleResponse(m_Strings, m_Log);
                            comms.ReceiveRecord(connected, false, recordIOModuleResponse);
                            recordIOModuleResponse.SetFromBuffer(connectionType, dataConversion);

                            failedDbm = (recordIOModuleResponse.ReturnCode != "OK");
                            break;
                        }
                    case 16:
                        {
                            XComRecordIOReturnCode recordIOReturnCode = new XComRecordIOReturnCode(m_Strings, m_Log);
                            comms.ReceiveRecord(connected, false, recordIOReturnCode);
                            recordIOReturnCode.SetFromBuffer(connectionType, dataConversion);

                            failedDbm = (recordIOReturnCode.ReturnCode != "OK");
                            break;
                        }
                    case 5:
                        {
                            // The terminating record stays unread here and is consumed after the
                            // loop.
                            peeking = false;
                            break;
                        }
                    // Unknown commands are read and skipped.
                    default:
                        {
                            comms.ReceiveRecord(connected, false, recordCommand);
                            break;
                        }
                }
            }

            // Consumes the record that ended the loop, so the next exchange starts at a fresh
            // record.
            comms.ReceiveRecord(connected, false, recordCommand);

            if (failedDbm)
            {
                // Thrown only after the reply stream has been fully drained.
                throw new XComCommitRollbackException(m_Strings);
            }

            object[] parameters09 = { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDatabase::FinaliseTransactions", "Ended", parameters09);
        }

        #endregion

        #region Public methods

        internal void Commit(bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, string logStampFunctionName)
        {
            // Action 30 takes the commit path; any value other than 90 sends command 18.
            FinaliseTransactions(connected, connectionType, comms, netObjectManager, dataConversion, 30,logStampFunctionName);
        }

        internal void Rollback(bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, string logStampFunctionName)
        {
            // Action 90 is the only value that sends command 19.
            FinaliseTransactions(connected, connectionType, comms, netObjectManager, dataConversion, 90, logStampFunctionName);
        }

        #endregion

    }
}
