// Stand-in for the Steamworks interop's enumerations, with the members that the game names.
namespace Cyrotor.Interop.Steamworks
{
    public enum EAccountType
    {
        k_EAccountTypeInvalid,
        k_EAccountTypeIndividual,
        k_EAccountTypeMultiseat,
        k_EAccountTypeGameServer,
        k_EAccountTypeAnonGameServer,
        k_EAccountTypePending,
        k_EAccountTypeContentServer,
        k_EAccountTypeClan,
        k_EAccountTypeChat,
        k_EAccountTypeConsoleUser,
        k_EAccountTypeAnonUser,
        k_EAccountTypeMax,
    }

    public enum EUniverse
    {
        k_EUniverseInvalid,
        k_EUniversePublic,
        k_EUniverseBeta,
        k_EUniverseInternal,
        k_EUniverseDev,
        k_EUniverseMax,
    }

    public enum EResult
    {
        /// <summary>
        /// These are numbered from 0 in the order shown. In the Steamworks SDK, OK is 1,
        /// FileNotFound is 9 and Timeout is 16, so a raw number from Steam would map to another
        /// name here.
        /// </summary>
        k_EResultOK,
        k_EResultFileNotFound,
        k_EResultTimeout,
    }

    public enum EPersonaState
    {
        k_EPersonaStateOffline,
        k_EPersonaStateOnline,
        k_EPersonaStateBusy,
        k_EPersonaStateAway,
        k_EPersonaStateSnooze,
    }

    public enum EFriendRelationship
    {
        k_EFriendRelationshipNone,
        k_EFriendRelationshipBlocked,
        k_EFriendRelationshipRequestRecipient,
        k_EFriendRelationshipFriend,
        k_EFriendRelationshipRequestInitiator,
        k_EFriendRelationshipIgnored,
        k_EFriendRelationshipIgnoredFriend,
        k_EFriendRelationshipSuggested,

        // The game names this answer two ways.
        Friend = k_EFriendRelationshipFriend,
    }

    [System.Flags]
    public enum EFriendFlags
    {
    }

    public enum EOverlayToStoreFlag
    {
        k_EOverlayToStoreFlag_None,
    }

    public enum EBeginAuthSessionResult
    {
        k_EBeginAuthSessionResultOK,
        k_EBeginAuthSessionResultInvalidTicket,
        k_EBeginAuthSessionResultDuplicateRequest,
        k_EBeginAuthSessionResultInvalidVersion,
        k_EBeginAuthSessionResultGameMismatch,
        k_EBeginAuthSessionResultExpiredTicket,
    }

    /// <summary>
    /// The game names each answer two ways (OK and EAuthSessionResponseOK): both stand here with one value.
    /// </summary>
    public enum EAuthSessionResponse
    {
        EAuthSessionResponseOK,
        EAuthSessionResponseUserNotConnectedToSteam,
        EAuthSessionResponseNoLicenseOrExpired,
        EAuthSessionResponseVACBanned,
        EAuthSessionResponseLoggedInElseWhere,
        EAuthSessionResponseVACCheckTimedOut,
        EAuthSessionResponseAuthTicketCanceled,
        EAuthSessionResponseAuthTicketInvalidAlreadyUsed,
        EAuthSessionResponseAuthTicketInvalid,
        OK = EAuthSessionResponseOK,
        UserNotConnectedToSteam = EAuthSessionResponseUserNotConnectedToSteam,
        NoLicenseOrExpired = EAuthSessionResponseNoLicenseOrExpired,
        VACBanned = EAuthSessionResponseVACBanned,
        LoggedInElseWhere = EAuthSessionResponseLoggedInElseWhere,
        VACCheckTimedOut = EAuthSessionResponseVACCheckTimedOut,
        AuthTicketCanceled = EAuthSessionResponseAuthTicketCanceled,
        AuthTicketInvalidAlreadyUsed = EAuthSessionResponseAuthTicketInvalidAlreadyUsed,
        AuthTicketInvalid = EAuthSessionResponseAuthTicketInvalid,
    }

    public enum EServerMode
    {
        EServerModeInvalid,
        EServerModeNoAuthentication,
        EServerModeAuthentication,
        EServerModeAuthenticationAndSecure,
    }
}
