/*
 * Keeps the latest diagnostic status for each asset, publishes status changes to the status queue,
 * and keeps alarm records in the alarm repository in step with Flux detector events. When enabled,
 * startup clears the alarm repository before handing control to the base ExecuteAsync. Each timer
 * tick sends a snapshot of every stored status and, if connected, asks Flux for the system state
 * over TCP. Each Flux response runs through OnFluxResponse, which sends only the statuses that
 * AddOrUpdateDiagnostic reports as new or changed. Detector events also create or close alarm
 * records and then resend all stored alarms.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;


namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
	public class TaskDiagnostic : TaskServiceBase<ITaskDiagnosticConfig>
	{
		protected readonly IAlarmDbRepository alarmRepository;
		/// <summary>
		/// Latest status per asset Uid. OnFluxResponse writes to it, and the timer callback reads
		/// its Values to send a snapshot.
		/// </summary>
		private ConcurrentDictionary<string, DiagnosticStatus> assetDiagnostics = new ConcurrentDictionary<string, DiagnosticStatus>();


		public TaskDiagnostic(
							IMessageBroker messageBroker,
							ITcpClient tcpClient,
							ITaskDiagnosticConfig configuration,
							IStatusMap statusMap,
							IAssetDbRepository assetDbRepository,
							IAlarmDbRepository alarmRepository
		) : base(configuration, tcpClient, messageBroker, statusMap, assetDbRepository)
		{
			this.alarmRepository = alarmRepository ?? throw new System.ArgumentNullException(nameof(alarmRepository));

		}


		protected override Task ExecuteAsync(CancellationToken cancellationToken)
		{
			// Ensure at startup Alarm DB table is clean at start
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }
            Logger.Info("Clearing Alarm Db");
			// The repository is cleared before base.ExecuteAsync runs, so alarm records left from
			// an earlier run are never resent.
			lock (alarmRepository)
			{
				alarmRepository.Clear();
			}

			// The task from the base method is discarded, and this method returns a completed task
			// straight away.
			base.ExecuteAsync(cancellationToken);

			
			return Task.CompletedTask;
		}

		/// <summary>
		/// Always stores the new status. It returns true when the asset had no entry yet or the
		/// Status text differs. For example, a previous "Up" followed by a new "Up" returns false,
		/// and a first report for an asset returns true.
		/// </summary>
		private bool AddOrUpdateDiagnostic(DiagnosticStatus newStatus)
		{
			// Update the dictionary entry with new status
			// determine if the statusmap needs to be updated for the asset
			DiagnosticStatus currentStatus = assetDiagnostics.GetValueOrDefault(newStatus.AssociatedAsset);
			assetDiagnostics[newStatus.AssociatedAsset] = newStatus;

			return currentStatus == null || newStatus.Status != currentStatus.Status;

		}

		/// <summary>
		/// Unlike OnFluxResponse, which sends only changes, this sends every stored status on each
		/// tick, whether or not it changed.
		/// </summary>
		protected override void OnTimerElapsed(object state)
		{
			Logger.Info($"Sending {assetDiagnostics.Values.Count} diagnostic statuses");
			messageBroker.Send(config.QueueStatus, new DiagnosticStatusCollection(assetDiagnostics.Values));

			if (connected)
			{
				Logger.Info($"Sending REQUEST_SYSTEM_STATE");
				tcpClient.Send(new FluxRequest(FluxRequestType.SystemState, null, Data.FluxIntervalType.Seconds30).Bytes);
			}

		}

		protected override void OnFluxResponse(FluxResponse fluxResponse)
		{
			// Keyed by asset Uid, so when one response touches the same asset more than once, the
			// last changed status wins.
			Dictionary<string, DiagnosticStatus> diagnosticStatuses = new Dictionary<string, DiagnosticStatus>();

			Asset detector;
			AlarmDb alarmDb;
			List<AlarmDb> alarmDbToDelete = new List<AlarmDb>();
			// Subsystem and TrafficDetector are always tracked. Camera is added only when
			// EnableCameraAssets is set, and this list limits both status updates and alarm
			// handling.
			List<AssetType> diagnosticTypes = new List<AssetType>() { AssetType.Subsystem, AssetType.TrafficDetector };
			if (config.EnableCameraAssets)
			{
				diagnosticTypes.Add(AssetType.Camera);
			}
			switch (fluxResponse.ResponseType)
			{
				case FluxResponseType.DetectorEvent:
					Logger.Info($"Flux says {fluxResponse.ResponseType} {fluxResponse.EventType} {fluxResponse.EventId} {fluxResponse.Active}");

					
					// "Down" only when the event is NoVideo or CommunicationError and Active is
					// true; a null Active counts as false. For example, an active BadVideo event
					// or an inactive NoVideo event yields "Up".
					var status = ((fluxResponse.EventType == FluxEventType.NoVideo) || (fluxResponse.EventType == FluxEventType.CommunicationError))
						&& fluxResponse.Active.GetValueOrDefault(false) ?
						"Down" : "Up";

					// Populate Two diagnostics
					// One with the "Root Subsystem" status based on the asset state
						foreach (var assetType in diagnosticTypes)
						{
							// The same Flux device id is looked up as an asset under each tracked
							// type, so one device can update up to three assets.
							detector = statusMap.Asset.Get(new AssetExternalKey(fluxResponse.DeviceId.ToString(), config.FluxSystemUID, assetType));
							var diagnosticDetectorStatus = BuildDiagnosticStatus(detector, status);
							if (AddOrUpdateDiagnostic(diagnosticDetectorStatus))
							{
								diagnosticStatuses[detector.Uid] = diagnosticDetectorStatus;
							}
						}

						// Only "Down" spreads to child units. An "Up" detector event does not
						// reset units that were marked Down earlier.
						if (status == "Down")
						{
							detector = statusMap.Asset.Get(new AssetExternalKey(fluxResponse.DeviceId.ToString(), config.FluxSystemUID, AssetType.Subsystem));

							// Update all the Children Assets under Subsystem 
							int associatedUnitId = detector.Id;
							// A unit is a child when its DetectionUnitId parameter equals the
							// subsystem's Id. For example, a subsystem with Id 7 marks Down every
							// SubsystemUnit whose DetectionUnitId is 7. Units without that
							// parameter compare as null and are skipped.
							var units = statusMap.Asset.GetAll(new SystemKey(AssetType.SubsystemUnit, config.FluxSystemUID));
							List<Asset> childUnits = new List<Asset>();
							foreach (Asset unit in units)
							{
								// Get the List of Children Assets Under Subsystem
								if ((int?)unit.Parameters.Where(p => p.Key == "DetectionUnitId").FirstOrDefault()?.Value == associatedUnitId)
									{
										childUnits.Add(unit);
									}
								}

							foreach (Asset associatedAssets in childUnits)
							{
								var diagnosticChildStatus = BuildDiagnosticStatus(associatedAssets, status);
								if (AddOrUpdateDiagnostic(diagnosticChildStatus))
								{
									diagnosticStatuses[associatedAssets.Uid] = diagnosticChildStatus;
								}
							}
						}

						// Do the other one with the alarm status
						AssetType alarmAssetType = GetAssetTypeFromFluxEventType(fluxResponse.EventType);
						// Event types not mapped by GetAssetTypeFromFluxEventType give Undefined,
						// and camera events give Camera, which is skipped unless camera assets are
						// enabled; these paths change no alarms and send none.
						if (diagnosticTypes.Contains(alarmAssetType))
						{
							detector = statusMap.Asset.Get(new AssetExternalKey(fluxResponse.DeviceId.ToString(), config.FluxSystemUID, alarmAssetType));

							// Find the Alarm in the DB
							alarmDb = alarmRepository.GetAll().Where(a => a.ExternalId ==
									fluxResponse.EventId.ToString()).FirstOrDefault();
							// Alarm records are matched by EventId text, so repeated active
							// reports for the same event create only one record.
							if (fluxResponse.Active.GetValueOrDefault(false))
							{
								if (alarmDb == null)
								{
									// The description adds Level and ZoneRef only when they are
									// positive. For example, EventId 12, Level 3 and ZoneReference
									// 0 give "EventId: 12, Level:3".
									alarmRepository.Create(new AlarmDb
									{
										AssociatedAsset = detector.Uid,
										ExternalId = fluxResponse.EventId.ToString(),
										Description = $"EventId: {fluxResponse.EventId}"
											+ (fluxResponse.Level.GetValueOrDefault(0) > 0 ?
											$", Level:{fluxResponse.Level}" : "")
											+ (fluxResponse.ZoneReference.GetValueOrDefault(0) > 0 ?
											$", ZoneRef: {fluxResponse.ZoneReference}" : ""),
										StartTime = fluxResponse.Timestamp,
										EndTime = null,
										Code = $"{fluxResponse.EventType}"
									}).Wait();
								}
							}
							else // Flush the Alarm DB
							{
								// An inactive report with no matching record is ignored. A
								// matching one gets its EndTime, is saved and is queued for
								// deletion.
								if (alarmDb != null)
								{
									alarmDb.EndTime = fluxResponse.Timestamp;
									alarmRepository.Update(alarmDb).Wait();
									alarmDbToDelete.Add(alarmDb);
								}
							}
							// Sending happens before deletion, so a closed alarm goes out once
							// with its EndTime set and is then removed from the repository.
							SendAllAlarmsToOmnia();
							alarmRepository.Delete(alarmDbToDelete).Wait();
						}
					break;
				// A zone data message marks the zone Up. It also marks the zone's detection unit
				// Up under each tracked type when the unit can be found.
				case FluxResponseType.ZoneIntegratedData: // same content
				case FluxResponseType.ZoneFlowData: // same content
					{
						Asset zone = statusMap.Asset.Get(new AssetExternalKey(fluxResponse.ZoneId.ToString(), config.FluxSystemUID, AssetType.SubsystemUnit));
						Asset detection = null;
						var detectionUnitIdParameter = zone.Parameters.Where(p => p.Key == "DetectionUnitId").FirstOrDefault();
						if (detectionUnitIdParameter != null)
						{
							var detectionUnitId = detectionUnitIdParameter.Value;
							// The DetectionUnitId parameter value is cast to int and matched
							// against Subsystem asset Ids. No match leaves detection null.
							detection = statusMap.Asset.GetAll(AssetType.Subsystem).Where(asset => asset.Id == (int)detectionUnitId).FirstOrDefault();
						}
						Logger.Info($"Flux says {fluxResponse.ResponseType} from TrafficDetector {zone.ExternalId} DetectionUnit {(detection?.ExternalId ?? "None")}");

						var diagnosticZoneStatus = BuildDiagnosticStatus(zone, "Up");
						if (AddOrUpdateDiagnostic(diagnosticZoneStatus))
						{
							diagnosticStatuses[zone.Uid] = diagnosticZoneStatus;
						}

						if (detection != null)
						{
							// No Distinct here, otherwise the MemoryStorageProvider gets confused between TrafficDetector and Subsystem.
							foreach (var assetType in diagnosticTypes)
							{
								{
									// zone is reused here for the detection's assets, which are
									// looked up by the detection's ExternalId.
									zone = statusMap.Asset.Get(new AssetExternalKey(detection.ExternalId, config.FluxSystemUID, assetType));

									var diagnosticChildStatus = BuildDiagnosticStatus(zone, "Up");
									if (AddOrUpdateDiagnostic(diagnosticChildStatus))
									{
										diagnosticStatuses[zone.Uid] = diagnosticChildStatus;
									}
								}
							}
						}
					}
					break;
				// Each history record is handled like a single zone data message, and changes from
				// all records go into one collection.
				case FluxResponseType.IntegratedDataHistory:
					{
						Logger.Info($"Flux says {fluxResponse.ResponseType}," +
							$" {fluxResponse.NumRecords} records");

						foreach (var dataHistory in fluxResponse.DataHistory)
						{
							Asset detection =  null;
							Asset zone = statusMap.Asset.Get(new AssetExternalKey(dataHistory.ZoneId.ToString(),
								config.FluxSystemUID, AssetType.SubsystemUnit));
							var detectionUnitIdParameter = zone.Parameters.Where(p => p.Key == "DetectionUnitId").FirstOrDefault();
							if (detectionUnitIdParameter != null)
							{
								var detectionUnitId = detectionUnitIdParameter.Value;
								detection = statusMap.Asset.GetAll(AssetType.Subsystem).Where(asset => asset.Id == (int)detectionUnitId).FirstOrDefault();
							}

							Logger.Info($"Flux says {fluxResponse.ResponseType} from TrafficDetector {zone.ExternalId} DetectionUnit {(detection?.ExternalId ?? "None")}");

							var diagnosticZoneStatus = BuildDiagnosticStatus(zone, "Up");
							if (AddOrUpdateDiagnostic(diagnosticZoneStatus))
							{
								diagnosticStatuses[zone.Uid] = diagnosticZoneStatus;
							}

							if (detection != null)
							{
								// No Distinct here, otherwise the MemoryStorageProvider gets confused between TrafficDetector and Subsystem.
								foreach (var assetType in diagnosticTypes)
								{
									{
										zone = statusMap.Asset.Get(new AssetExternalKey(detection.ExternalId,
											config.FluxSystemUID, assetType));

										var diagnosticChildStatus = BuildDiagnosticStatus(zone, "Up");
										if (AddOrUpdateDiagnostic(diagnosticChildStatus))
										{
											diagnosticStatuses[zone.Uid] = diagnosticChildStatus;
										}
									}
								}
							}
						}
					}
					break;
			}
			// This runs for every response type, so an unhandled type or a response with no
			// changes sends an empty collection.
			messageBroker.Send(config.QueueStatus, new DiagnosticStatusCollection(diagnosticStatuses.Values));
		}

		/// <summary>
		/// Device-level faults map to Camera and traffic events map to TrafficDetector. Null or
		/// unlisted types map to Undefined.
		/// </summary>
		private AssetType GetAssetTypeFromFluxEventType(FluxEventType? fluxEventType)
		{
			if (fluxEventType != null)
			{
				switch (fluxEventType)
				{
					case FluxEventType.NoVideo:
					case FluxEventType.CommunicationError:
					case FluxEventType.BadVideo:
					case FluxEventType.RebootEvent:
					case FluxEventType.NoRedundantPwr:
					case FluxEventType.RedundantError:
					case FluxEventType.IoExpansionError:
					case FluxEventType.DbSyncError:
					case FluxEventType.BadPresenceQuality:
					case FluxEventType.Temperature:
					case FluxEventType.RecordingError:
					case FluxEventType.PowerDrop:
					case FluxEventType.RadarError:
					case FluxEventType.RadarInterference:
						return AssetType.Camera;
					case FluxEventType.ServiceLevelX:
					case FluxEventType.StoppedVehicle:
					case FluxEventType.SpeedDrop:
					case FluxEventType.InverseDirection:
					case FluxEventType.Smoke:
					case FluxEventType.ZoneActive:
					case FluxEventType.Pedestrian:
					case FluxEventType.FallenObject:
					case FluxEventType.UnderSpeed:
					case FluxEventType.Overspeed:
					case FluxEventType.NightmodeEvent:
					case FluxEventType.PresenceLevelX:
					case FluxEventType.BicyclePresence:
					case FluxEventType.Queue:
					case FluxEventType.FirePre:
					case FluxEventType.Fire:
					case FluxEventType.FireCigarette:
						return AssetType.TrafficDetector;
					default: // Also we are not handling all response types
						return AssetType.Undefined;
				}
			}
			else
				return AssetType.Undefined;
		}
		/// <summary>
		/// The stored Status is the Omnia status that Utils.MapOmniaStatus gives for the asset's
		/// type and the text "Up" or "Down". LastUpdateTime and StatusTime each read Clock.Now.
		/// </summary>
		private DiagnosticStatus BuildDiagnosticStatus(Asset asset, string status)
		{
			return new DiagnosticStatus
			{
				AssociatedAsset = asset.Uid,
				LastUpdateTime = Clock.Now,
				StatusTime = Clock.Now,
				Status = Utils.MapOmniaStatus(asset.Type, status)
			};
		}
		/// <summary>
		/// Every stored record is resent, including ones still open, and each call gives every
		/// alarm a new Uid. Nothing is sent when the repository is empty.
		/// </summary>
		private void SendAllAlarmsToOmnia()
		{
			// Send all the remaining Alarms to ominia
			var alarms = new List<Alarm>();
			foreach (var alarmRecord in alarmRepository.GetAll())
			{
				alarms.Add(new Alarm
				{
					AssociatedAsset = alarmRecord.AssociatedAsset,
					ExternalId = alarmRecord.ExternalId,
					Description = alarmRecord.Description,
					StartTime = alarmRecord.StartTime,
					EndTime = alarmRecord.EndTime,
					Code = alarmRecord.Code,
					Uid = UidGenerator.New
				});
			}
			if (alarms.Count > 0)
			{
				Logger.Info($"Sending {alarms.Count} open alarms");
				messageBroker.Send(config.QueueAlarm, new AlarmCollection(alarms));
			}
		}


	}
}
