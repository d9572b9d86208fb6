/*
 * Carries out a commit or a rollback on the legacy X base and throws if the remote side reports
 * failure. Commit and Rollback both hand their action code to FinaliseTransactions. On the first
 * call, that method creates a function net object and a linked Dbm net object, sends a definition
 * record for each and caches both. Every call then sends activate records for the two objects and
 * a transaction record, and sends them as one transaction. It then reads the solicited responses
 * up to TRANSACTION_END.
 */
using System;

namespace LorvaVel
{
	/// <summary>
	/// Manages commit/rollback for the legacy X base
	/// </summary>
	internal class XComDatabase
	{
		/// <summary>
		/// Cached function net object. It is created and announced to the remote side on the first
		/// finalisation only, and reused by later calls on this instance.
		/// </summary>
		XComNetObject m_FunctionNetObjectCommit;
		/// <summary>
		/// Cached Dbm net object. It is created after the function object and linked to it through
		/// that object's ObjectId and Sequence.
		/// </summary>
		XComNetObject m_DbmNetObjectCommit;

		MultilingualString m_Strings;
		Logger m_Log;
		
		/// <summary>
		/// Specific construction for manging commit/rollback
		/// </summary>
		public XComDatabase(MultilingualString strings,
		                    Logger log)
		{
			// Both cached objects start null, so the first FinaliseTransactions call builds and
			// sends their definition records.
			m_FunctionNetObjectCommit = null;
			m_DbmNetObjectCommit = null;

			m_Strings = strings;
			m_Log = log;
		}
		
		/// <summary>
		/// Finalisation (Commit or Rollback) via sending the corresponding transaction then waiting for the corresponding solicited response.
		/// Same functionality for both commit and rollback. Choice made by parameter.
		/// </summary>
		private void FinaliseTransactions(bool connected,
		                                  ConnectionType connectionType,
		                                  XCom comms,
		                                  XComNetObjectManager netObjectManager,
		                                  XComDataConversion dataConversion,
		                                  short action,
		                                  string logStampFunctionName)
		{
			Boolean createdInstanceNew = false;
			XComNetObject netObject;
			string id;
			
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComDatabase::FinaliseTransactions", "Started");

			// Create the local NetObjectFunction for sending
			if (m_FunctionNetObjectCommit == null)
			{
				// Name for Function NetObject
				id = string.Format("{0}.{1}.{2}.{3}.{4}",
				                   "LOpnCmtRlb",
				                   (short)Types.NETOBJECT_FUNCTION,
				                   (short)0, //Aux1
				                   (short)Types.NET,
				                   (short)0); //Aux2
				
				// The lookup is by name, so equal ids resolve to the same net object.
				netObject = netObjectManager.LocateNetObjectByName((short)Types.NETOBJECT_FUNCTION,
				                                                   id,
				                                                   0,0,0,
				                                                   ref createdInstanceNew);
				// Cached before the Dbm block runs, because that block reads this field's ObjectId
				// and Sequence.
				m_FunctionNetObjectCommit = netObject;

				XComRecordNetObjectFunction recordNetObjectFunction =
					new XComRecordNetObjectFunction(m_FunctionNetObjectCommit.ObjectId,
					                                netObject.LinkedObjectId,
					                                id,
					                                logStampFunctionName,
					                                false,//Environment
					                                1,//HighSecurityAndPermission
					                                false,//ExternalisationRequest
					                                m_Strings,
					                                m_Log);
				// Each record is buffered for the connection type and data conversion before
				// SendRecord; the same pattern repeats for every record below.
				recordNetObjectFunction.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, recordNetObjectFunction);
			}
			
			// Create the local NetObjectDbm for sending
			if (m_DbmNetObjectCommit == null)
			{
				// Name for Dbm NetObject
				id = string.Format("{0}.{1}.{2}.{3}.{4}.{5}",
				                   m_FunctionNetObjectCommit.ObjectId,
				                   "LOpnCmtRlb",
				                   (short)Types.NETOBJECT_DBM,
				                   (short)0, //Aux1
				                   (short)0, //Aux2
				                   (short)0); //Aux3

				netObject = netObjectManager.LocateNetObjectByName((short)Types.NETOBJECT_DBM,
				                                                   id,
				                                                   0,
				                                                   m_FunctionNetObjectCommit.ObjectId,
				                                                   m_FunctionNetObjectCommit.Sequence,
				                                                   ref createdInstanceNew);
				m_DbmNetObjectCommit = netObject;

				// The commit or rollback action is written into the Dbm definition only here, when
				// the Dbm object is first created; later calls reuse this object without resending
				// its definition.
				XComRecordNetObjectDbm recordNetObjectDbm =
					XComRecordNetObjectDbm.CreateInstanceForCommitOrRollback(m_DbmNetObjectCommit.ObjectId,
					                                                         netObject.LinkedObjectId,
					                                                         id,
					                                                         action, //Commit/Rollback
					                                                         0,//Caution
					                                                         m_Strings,
					                                                         m_Log);
				recordNetObjectDbm.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, recordNetObjectDbm);
			}
			
			// Build Activate Function record
			XComRecordActivate recordActivateFunction =
				new XComRecordActivate((byte)Types.ACTIVATE_FUNCTION,
				                       m_FunctionNetObjectCommit.ObjectId,
				                       (short)m_FunctionNetObjectCommit.Sequence,
				                       m_Strings,
				                       m_Log);
			recordActivateFunction.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, recordActivateFunction);

			// Build Activate Dbm record
			XComRecordActivate recordActivateDbm =
				new XComRecordActivate((byte)Types.ACTIVATE_DBM,
				                       m_DbmNetObjectCommit.ObjectId,
				                       (short)m_DbmNetObjectCommit.Sequence,
				                       m_Strings,
				                       m_Log);
			recordActivateDbm.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, recordActivateDbm);

			// Build Operation Transaction
			byte type;
			// Any action other than DBM_ROLLBACK_OPERATION produces a commit transaction record.
			if (action == (short)Types.DBM_ROLLBACK_OPERATION)
			{
				type = (byte)Types.TRANSACTION_ROLLBACK;
			}
			else
			{
				type = (byte)Types.TRANSACTION_COMMIT;
			}
			
			XComRecord recordTransaction =
				new XComRecord(type,
				               3,  // Operation Transaction
				               m_Strings,
				               m_Log);
			recordTransaction.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, recordTransaction);
			
			// Send these records attached to a transaction
			comms.SendTransaction(connected, connectionType, dataConversion);
			
			// Peek for the first solicited response which corresponds to the OK/NOK of the commit/rollback
			XComRecord recordResponse = new XComRecord(m_Strings, m_Log);
			// Starts as an error, so if no module response or local return code arrives before
			// TRANSACTION_END, the call fails.
			Boolean errorCommitRollback = true;
			
			// The loop exits only when a peeked record is TRANSACTION_END.
			while (true)
			{
				m_Log.Log(LogLevel.Debug, "LorvaVel::XComDatabase::FinaliseTransactions", "Peeking Started");
				// A peek (true) reports the next record type without consuming it. Each branch
				// then reads the record for real (false) into the matching record class.
				byte recordType = comms.ReceiveRecord(connected, true, recordResponse);
				m_Log.Log(LogLevel.Debug, "LorvaVel::XComDatabase::FinaliseTransactions", "Peeking Ended <{0}>",
				         new object[] { recordType } );
				
				if (recordType == (byte)Types.TRANSACTION_END)
				{
					break;
				}
				
				switch( recordType )
				{
					case (byte)Types.MODULE_RESPONSE:
						XComRecordIOModuleResponse recordResponseModule = new XComRecordIOModuleResponse(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, recordResponseModule);
						recordResponseModule.SetFromBuffer(connectionType, dataConversion);
						// A later response record overwrites this flag, so the last module
						// response or return code seen decides the outcome.
						errorCommitRollback = (recordResponseModule.ReturnCode != RecordStringMapOption.OK) ;
						break;
					case (byte)Types.RETURN_CODE_LOCAL:
						XComRecordIOReturnCode recordResponseReturnCode = new XComRecordIOReturnCode(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, recordResponseReturnCode);
						recordResponseReturnCode.SetFromBuffer(connectionType, dataConversion);
						// Same rule as the module response: a non-OK return code marks the
						// finalisation as failed, unless a later OK record overrides it.
						errorCommitRollback = (recordResponseReturnCode.ReturnCode != RecordStringMapOption.OK) ;
						break;
					// Other record types are read and skipped; they do not change the outcome.
					default:
						// The record is consumed into the scratch recordResponse and its contents
						// are ignored.
						comms.ReceiveRecord(connected, false, recordResponse);
						break;
				}
			}
			
			// At this point: TransactionEnd recordResponse received
			// So: Must receive it
			comms.ReceiveRecord(connected, false, recordResponse);
			
			// The exception is raised only after TRANSACTION_END has been consumed. The reply
			// stream is therefore fully read whether the call succeeds or throws.
			if (errorCommitRollback)
			{
				throw new XComCommitRollbackException(m_Strings);
			}
			
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComDatabase::FinaliseTransactions", "Ended");
		}
		
		/// <summary>
		/// Commits the connection's transaction.
		/// </summary>
		/// <returns>Void</returns>
		internal void Commit(bool connected,
		                    ConnectionType connectionType,
		                         XCom comms,
		                         XComNetObjectManager netObjectManager,
		                         XComDataConversion dataConversion,
		                         string logStampFunctionName)
		{
			// Passes DBM_COMMIT_OPERATION, which selects a TRANSACTION_COMMIT record. It throws
			// XComCommitRollbackException if the reply is not OK.
			this.FinaliseTransactions(connected, connectionType, comms, netObjectManager, dataConversion, (short)Types.DBM_COMMIT_OPERATION, logStampFunctionName);
		}
		
		/// <summary>
		/// Rolls back-out the connection's transaction.
		/// </summary>
		/// <returns>Void</returns>
		internal void Rollback(bool connected,
		                      ConnectionType connectionType,
		                           XCom comms,
		                           XComNetObjectManager netObjectManager,
		                           XComDataConversion dataConversion,
		                           string logStampFunctionName)
		{
			// Passes DBM_ROLLBACK_OPERATION, which selects a TRANSACTION_ROLLBACK record. It
			// throws XComCommitRollbackException if the reply is not OK.
			this.FinaliseTransactions(connected, connectionType, comms, netObjectManager, dataConversion, (short)Types.DBM_ROLLBACK_OPERATION, logStampFunctionName);
		}
	}
}
