/*
 * Callback types for a subject update, and for a message with a replicated flag and an outgoing
 * Lidgren message.
 */
using Lidgren.Network;

public delegate void onSubjectUpdated(INetworkSubject subject);
public delegate void onSubjectMessage(INetworkSubject subject, bool replicated, NetOutgoingMessage msg);
