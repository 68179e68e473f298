/*
 * Exception that carries an AccessDenialReason alongside its message, so catch sites can branch on
 * the cause.
 */
using System;

namespace ShadowBrowser;

public sealed class AccessDeniedException : Exception
{
    public AccessDenialReason Reason { get; }

    public AccessDeniedException(AccessDenialReason reason, string message)
        : base(message)
    {
        Reason = reason;
    }
}
