/*
 * Describes one diplomatic term as the interface shows it: its display text and category, how it
 * applies, an optional amount with the resource stocks of both empires, its tooltip data, cost,
 * cooldown, an AI preview value, whether it is hidden, failure text and priority, plus an image
 * fetched for a requested size.
 */
using System;
using Cyrotor;
using UnityEngine;

public interface IGuiDiplomaticTerm
{
	StaticString Name { get; }

	GuiDiplomaticTermType Type { get; }

	string Title { get; }

	string Description { get; }

	string Category { get; }

	DiplomaticTerm.ApplicationMethod ApplicationMethod { get; }

	bool IsQuantified { get; }

	float Amount { get; }

	float ResourceStockValue { get; }

	float OtherEmpireResourceStockValue { get; }

	float OtherEmpireResourceMaxValue { get; }

	Color Color { get; }

	string TooltipClass { get; }

	object TooltipTarget { get; }

	object TooltipContext { get; }

	float EmpirePointCost { get; }

	int Cooldown { get; }

	float AIPreviewFeedbackValue { get; }

	bool Hidden { get; }

	string FailureInfos { get; }

	int Priority { get; }

	Texture2D GetImage(StaticString imageSize);
}
