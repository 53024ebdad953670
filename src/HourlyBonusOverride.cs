/*
 * Describes a dated bonus override that applies only during a daily hour window, with checks
 * against local time for whether it is live now or starts tomorrow.
 */
using System;
using UnityEngine;

public class HourlyBonusOverride
{
	public DateTime StartDate;
	public DateTime EndDate;
	public int BaseAmount;
	public int ActiveStart;
	public int ActiveEnd;
	public bool IsDoubleMultiplier;
	
	public HourlyBonusOverride(DateTime start, DateTime end, int baseAmount, int activeStart, int activeEnd, bool isDoubleMultiplier)
	{
		StartDate = start;
		EndDate = end;
		BaseAmount = baseAmount;
		ActiveStart = activeStart;
		ActiveEnd = activeEnd;
		IsDoubleMultiplier = isDoubleMultiplier;
	}
	
	public bool IsActive()
	{
		// The hour window is half-open: with ActiveStart 18 and ActiveEnd 22 it matches from 18:00
		// to 21:59.
		if(StartDate <= System.DateTime.Now && EndDate >= System.DateTime.Now && System.DateTime.Now.Hour >= ActiveStart && System.DateTime.Now.Hour < ActiveEnd)
			return true;
		return false;
	}
	
	public bool IsActiveFollowingDay()
	{
		// Matches when tomorrow is the calendar date of StartDate and the override has not
		// ended before tomorrow.
		DateTime tomorrow = System.DateTime.Now.AddDays(1).Date;
		if(tomorrow == StartDate.Date && EndDate >= tomorrow)
		{
			return true;
		}
		return false;
	}
}
