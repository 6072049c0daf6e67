/*
 * Relays domain events to every connected SignalR client as one "data-changed" message. Each
 * handler maps its event to an action, an entity type and, where the event has one, an entity id.
 * Create, update, delete and restore events exist for secure objects and video complexes. The two
 * state-update events carry no id, so clients learn only that complex states changed and must
 * reload them.
 */
using System.Threading.Tasks;
using JKang.EventBus;
using Microsoft.AspNetCore.SignalR;
using ElmeRex.EventBus.Events;
using ElmeRex.SignalR.Hubs;
using ElmeRex.SignalR.Models;

namespace ElmeRex.EventBus.Handlers
{
	public class DataChangedEventsHandler
		: IEventHandler<SecureObjectCreatedEvent>
		, IEventHandler<SecureObjectUpdatedEvent>
		, IEventHandler<SecureObjectDeletedEvent>
		, IEventHandler<SecureObjectRestoredEvent>
		, IEventHandler<VideoComplexCreatedEvent>
		, IEventHandler<VideoComplexUpdatedEvent>
		, IEventHandler<VideoComplexDeletedEvent>
		, IEventHandler<VideoComplexRestoredEvent>
		, IEventHandler<PiranStatesUpdatedEvent>
		, IEventHandler<BspStatesUpdatedEvent>
	{
		/// <summary>
		/// Clients listen under this exact name, so changing it stops every client from receiving
		/// updates.
		/// </summary>
		private const string ClientEventName = "data-changed";

		private readonly IHubContext<DataChangeHub> _hubContext;

		public DataChangedEventsHandler(IHubContext<DataChangeHub> hubContext)
		{
			_hubContext = hubContext;
		}

		/// <summary>
		/// Sends to all clients of the hub regardless of which entity changed; the task is returned
		/// to the caller so that send failures surface to the event bus.
		/// </summary>
		private async Task BroadcastDataChangedClientEvent(DataChangedClientEventArgs @event)
		{
			await _hubContext.Clients.All.SendAsync(ClientEventName, @event);
		}

		/// <summary>
		/// Each handler returns the broadcast task directly instead of awaiting it, so no extra
		/// state machine is created.
		/// </summary>
		public Task HandleEventAsync(SecureObjectCreatedEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Create,
				DataChangedEntityType.SecureObject,
				@event.SecureObjectId));

		public Task HandleEventAsync(SecureObjectUpdatedEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Update,
				DataChangedEntityType.SecureObject,
				@event.SecureObjectId));

		public Task HandleEventAsync(SecureObjectDeletedEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Delete,
				DataChangedEntityType.SecureObject,
				@event.SecureObjectId));

		public Task HandleEventAsync(SecureObjectRestoredEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Restore,
				DataChangedEntityType.SecureObject,
				@event.SecureObjectId));

		/// <summary>
		/// Video complex events carry their id in ComplexId, whereas secure object events use
		/// SecureObjectId.
		/// </summary>
		public Task HandleEventAsync(VideoComplexCreatedEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Create,
				DataChangedEntityType.VideoComplex,
				@event.ComplexId));

		public Task HandleEventAsync(VideoComplexUpdatedEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Update,
				DataChangedEntityType.VideoComplex,
				@event.ComplexId));

		public Task HandleEventAsync(VideoComplexDeletedEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Delete,
				DataChangedEntityType.VideoComplex,
				@event.ComplexId));

		public Task HandleEventAsync(VideoComplexRestoredEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Restore,
				DataChangedEntityType.VideoComplex,
				@event.ComplexId));

		/// <summary>
		/// Piran state updates are sent without an entity id, since the merged states cover every
		/// complex at once.
		/// </summary>
		public Task HandleEventAsync(PiranStatesUpdatedEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Update,
				DataChangedEntityType.VideoComplexState));

		/// <summary>
		/// BSP state updates are reported under the same VideoComplexState entity type as Piran
		/// updates, so clients cannot tell the two apart from this message.
		/// </summary>
		public Task HandleEventAsync(BspStatesUpdatedEvent @event) =>
			BroadcastDataChangedClientEvent(new DataChangedClientEventArgs(
				DataChangedAction.Update,
				DataChangedEntityType.VideoComplexState));
	}
}
