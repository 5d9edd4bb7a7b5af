/*
 * Exposes an inspector-assigned list of announcement prefabs, whose header requires the seasonal
 * one first.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnnouncementViewList : MonoBehaviour
{
    [Header(("Seasonal Announcement must be first!"))]
    [SerializeField]
    private List<Announcement>
        announcementPrefabs;

    public List<Announcement> AnnouncementPrefabs => announcementPrefabs;
}
