/*
 * Notification window that adds nothing to its simple-description base class.
 */
using UnityEngine;
using Cyrotor;

public class AcademyDiscoveredNotificationWindow : SimpleDescriptionNotificationWindow
{
}
