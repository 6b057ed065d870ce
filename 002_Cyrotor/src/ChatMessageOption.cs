/*
 * Chat message bit flags. Default (273) combines RecipientGlobal, TypeUser and ScopeNetwork, and
 * each Filter value masks one group.
 */
using System;

[Flags]
public enum ChatMessageOption
{
	None = 0, 
	Default = 273, 
	RecipientGlobal = 1, 
	RecipientAlliance = 2, 
	RecipientParty = 4, 
	RecipientWhisper = 8, 
	TypeUser = 16, 
	TypeSystem = 32, 
	ScopeNetwork = 256, 
	ScopeLocal = 512, 
	ScopeNull = 16384, 
	NoFormat = 4096, 
	FilterRecipient = 15, 
	FilterType = 240, 
	FilterScope = 3840
}
