/*
 * Fills a list supplied by the caller with ranked competitors, stored as integer pairs.
 */
using System.Collections.Generic;
using Cyrotor.Collections;
using UnityEngine;
public interface IQuestRankProvider
{
  void GetCompetitorsRankedList(List<Pair<int, int>> rankedParticipants);
}
