/*
 * Tracks the drag of one row within a list of IDraggableListItem rows and tells the caller which
 * rows to shift and to what Y position. The caller sets MediaPresetWrappers and calls DragStart,
 * then calls DragMove for each pointer position. DragMove finds the row under the pointer with
 * GetIndexAtPosition, and MoveRows reports new positions through the move action. It records them
 * in iMovedRows so that unchanged positions are not sent again. DragEnd reports the last drop
 * index, and DragCancel sends moved rows back. A successful DragEnd sets ReorderInProgress, which
 * blocks further moves until the caller clears it.
 */
using System;
using System.Collections.Generic;
using Peldevio.KazooLib.Providers;

namespace Peldevio.KazooLib.Lib
{
	public class PlaylistReorder<T>
	{
		private bool iReorderInProgress;
		/// <summary>
		/// Maps each row index to the Y position last sent for it. A move is reported only when a
		/// row's target changes, and DragCancel uses this map to know which rows to restore.
		/// </summary>
		private Dictionary<int, int> iMovedRows;

		private double iLastPositionY;
		private double iLastDropIndex;
		/// <summary>
		/// Caches the row found by GetIndexAtPosition so that later searches start from it; -1
		/// means none yet.
		/// </summary>
		private int iLastKnownIndex;
		private int iLastToIndex;
		/// <summary>
		/// The target index from the previous MoveRows call, used to send rows back when the target
		/// retreats.
		/// </summary>
		private int iRowIndex;
		private bool iForwardPosYDirection;
		private bool iForwardDirection;

		private int iHeaderHeight;
		private int iRowHeight;

		private List<IDraggableListItem<T>> iMediaPresetWrappers;

		public PlaylistReorder(IPlaylistSizes aPlaylistSizes)
		{
			iHeaderHeight = aPlaylistSizes.PlaylistAlbumHeight;
			iRowHeight = aPlaylistSizes.PlaylistTrackHeight;
			iReorderInProgress = false;
			Init();
		}

		private void Init()
		{
			iMovedRows = new Dictionary<int, int>();
			iLastPositionY = -1;
			iLastDropIndex = -1;
			iLastKnownIndex = -1;
			iRowIndex = -1;
			iLastToIndex = -1;
		}

		public void DragStart()
		{
			Init();
		}

		/// <summary>
		/// Returns true once the dragged item passes the cached row by 20. Moving forward, its
		/// bottom must reach 20 past the row's end, and row 0 never passes this test. Moving back,
		/// its top must reach 20 above the row's start.
		/// </summary>
		public bool OutsideRowBoundaryCheck(int aRow, int aPosY, bool aDirection, int aDragItemHeight)
		{
			if (aDirection)
			{
				if (aRow > 0 && aPosY + aDragItemHeight >= iMediaPresetWrappers[aRow].YEndPosition + 20)
				{
					return true;
				}
			}
			else
			{
				if (aPosY <= iMediaPresetWrappers[aRow].YPosition - 20)
				{
					return true;
				}
			}
			return false;
		}

		public void DragMove(int posY, IDraggableListItem<T> aDragMediaPresetWrapper, Action<int, int> aMoveAction)
		{
			// The first move after DragStart only records the position, because the direction
			// needs a previous value.
			if (iLastPositionY == -1)
			{
				iLastPositionY = posY;
				return;
			}

			iForwardPosYDirection = false;
			if (posY >= iLastPositionY)
			{
				iForwardPosYDirection = true;
			}

			if (!iReorderInProgress && posY != iLastPositionY)
			{
				// Recomputes the target when no row is cached, the cache is row 0, or the item has
				// crossed the cached row's boundary. Otherwise the pointer is still within the
				// same row and nothing moves.
				if (iLastKnownIndex == -1 || iLastKnownIndex == 0 || OutsideRowBoundaryCheck(iLastKnownIndex, posY, iForwardPosYDirection, aDragMediaPresetWrapper.ItemHeight))
				{
					int fromIndex = aDragMediaPresetWrapper.ListIndex;
					int toIndex = fromIndex;

					toIndex = GetIndexAtPosition(posY, aDragMediaPresetWrapper.ItemHeight);

					iForwardDirection = false;

					if (toIndex > iLastToIndex)
					{
						iForwardDirection = true;
					}
					iLastToIndex = toIndex;

					MoveRows(fromIndex, toIndex, aDragMediaPresetWrapper, aMoveAction);
				}
			}
			iLastPositionY = posY;
		}

		public void DragCancel(Action<int, int> aMovedRowAction)
		{
			foreach (var row in iMovedRows)
			{
				aMovedRowAction.Invoke(row.Key, iMediaPresetWrappers[row.Key].YPosition);
			}
		}

		/// <summary>
		/// Moving forward, each row after the source up to the target shifts up by the item's
		/// height. Moving back, each row from the target to the one before the source shifts down
		/// by it. Example with 46-high rows at 0, 46 and 92: dragging row 0 to index 2 sends row 1
		/// to 0 and row 2 to 46.
		/// </summary>
		public void MoveRows(int aFromIndex, int aToIndex, IDraggableListItem<T> aDragMediaPresetWrapper, Action<int, int> aMoveAction)
		{
			// Dropping back on the source forgets the recorded moves, so the rows sliding home are
			// reported again.
			if (aFromIndex == aToIndex)
			{
				iMovedRows.Clear();
			}

			if (aToIndex >= 0)
			{
				int i;
				int moveYAmount;
				int existingRowPosition;

				if (aToIndex >= aFromIndex)
				{
					for (i = aFromIndex; i < aToIndex; i++)
					{
						int idx = i + 1;
						if (idx != aDragMediaPresetWrapper.ListIndex)
						{
							moveYAmount = (iMediaPresetWrappers[idx].YPosition - aDragMediaPresetWrapper.ItemHeight);

							if (!iMovedRows.TryGetValue(idx, out existingRowPosition) || moveYAmount != existingRowPosition)
							{
								iMovedRows[idx] = moveYAmount;
								aMoveAction.Invoke(idx, moveYAmount);
							}
						}
					}

					// When the target retreats from a further previous target, rows between them
					// are sent back to their own YPosition.
					if (iRowIndex != -1 && iRowIndex > aToIndex)
					{
						for (i = aToIndex; i <= iRowIndex; i++)
						{
							if (i < iMediaPresetWrappers.Count - 1)
							{
								moveYAmount = iMediaPresetWrappers[i + 1].YPosition;
								if (!iMovedRows.TryGetValue(i + 1, out existingRowPosition) || moveYAmount != existingRowPosition)
								{
									aMoveAction.Invoke(i + 1, moveYAmount);
									iMovedRows[i + 1] = moveYAmount;
								}
							}
						}
					}
					else if (iRowIndex == aToIndex)
					{
						moveYAmount = iMediaPresetWrappers[aFromIndex].YPosition;

						// method isn't executed if row changes
						if (aFromIndex == aToIndex)
						{
							if (!iMovedRows.TryGetValue(aFromIndex, out existingRowPosition) || moveYAmount != existingRowPosition)
							{
								aMoveAction.Invoke(aFromIndex, moveYAmount);
								iMovedRows[aFromIndex] = moveYAmount;
							}
						}

						if (aFromIndex > 0)
						{
							int newPosition = iMediaPresetWrappers[aFromIndex - 1].YPosition;
							if (aFromIndex == aToIndex && (!iMovedRows.TryGetValue(aFromIndex, out existingRowPosition) || newPosition != existingRowPosition))  // method isn't executed if row changes
							{
								aMoveAction.Invoke(aFromIndex - 1, newPosition);
								iMovedRows[aFromIndex - 1] = newPosition;
							}
						}
					}
					else if (iRowIndex != -1 && iRowIndex < aToIndex && aFromIndex == aToIndex)
					{
						moveYAmount = iMediaPresetWrappers[iRowIndex].YPosition;

						// method isn't executed if row changes
						if (aFromIndex == aToIndex)
						{
							if (!iMovedRows.TryGetValue(iRowIndex, out existingRowPosition) || moveYAmount != existingRowPosition)
							{
								aMoveAction.Invoke(iRowIndex, moveYAmount);
								iMovedRows[iRowIndex] = moveYAmount;
							}
						}
					}

					iRowIndex = aToIndex;
				}
				else
				{
					for (i = aFromIndex - 1; i >= aToIndex; i--)
					{
						int row = i;
						moveYAmount = iMediaPresetWrappers[row].YPosition + aDragMediaPresetWrapper.ItemHeight;
						if (!iMovedRows.TryGetValue(row, out existingRowPosition) || moveYAmount != existingRowPosition)
						{
							aMoveAction.Invoke(row, moveYAmount);
							iMovedRows[row] = moveYAmount;
						}
					}

					// If the previous target was at or before the new one, rows from just before
					// it up to just before the new target return to their own YPosition.
					if (iRowIndex != -1 && iRowIndex <= aToIndex)
					{
						for (i = iRowIndex; i <= aToIndex; i++)
						{
							if (i != aDragMediaPresetWrapper.ListIndex && i > 0)
							{
								moveYAmount = iMediaPresetWrappers[i - 1].YPosition;
								if (!iMovedRows.TryGetValue(i - 1, out existingRowPosition) || moveYAmount != existingRowPosition)
								{
									aMoveAction.Invoke(i - 1, moveYAmount);
									iMovedRows[i - 1] = moveYAmount;
								}
							}
						}
						iRowIndex = aToIndex;
					}
					else
					{
						iRowIndex = aToIndex;
					}
				}
				iLastDropIndex = aToIndex;
			}
		}

		/// <summary>
		/// Searches from the cached index. Moving forward, it picks the row before the first row
		/// that starts below the item's bottom less 20, or else the last row. Moving back, it picks
		/// the nearest row that starts no more than 20 below the pointer, or else row 0. Example:
		/// rows at 0, 46 and 92, with a 46-high item at 50 going forward. The seed is
		/// floor(50/76)=0, and 50+26=76 first falls below 92, so the result is index 1.
		/// </summary>
		public int GetIndexAtPosition(int aPosY, int aDragHeight)
		{
			if (iForwardPosYDirection)
			{
				if (iLastKnownIndex == -1)
				{
					iLastKnownIndex = (int)Math.Floor((double)aPosY / iHeaderHeight);
				}

				iLastKnownIndex = Math.Max(iLastKnownIndex, 0);

				for (int i = iLastKnownIndex; i < iMediaPresetWrappers.Count; i++)
				{
					if ((aPosY + (aDragHeight - 20)) < iMediaPresetWrappers[i].YPosition)
					{
						iLastKnownIndex = i - 1;
						iLastPositionY = aPosY;
						return iLastKnownIndex;
					}
				}
				iLastKnownIndex = iMediaPresetWrappers.Count - 1;
				return iLastKnownIndex;
			}
			if (iLastKnownIndex == -1)
			{
				iLastKnownIndex = (int)Math.Min(Math.Ceiling((double)aPosY / iRowHeight), iMediaPresetWrappers.Count - 1);
			}

			for (int i = iLastKnownIndex; i >= 0; i--)
			{
				if (iMediaPresetWrappers[i].YPosition <= aPosY + 20)
				{
					iLastPositionY = aPosY;
					iLastKnownIndex = i;
					return i;
				}
			}
			iLastKnownIndex = 0;
			return iLastKnownIndex;
		}

		/// <summary>
		/// Succeeds only if a drop index was recorded and the row at it is not the dragged item.
		/// Success sets ReorderInProgress, which the caller clears before moves are tracked again.
		/// </summary>
		public void DragEnd(IDraggableListItem<T> aTargetMediaPresetWrapper, Action<int> aSuccessAction, Action aCancelAction)
		{
			if (iLastDropIndex != -1 && iMediaPresetWrappers[(int)iLastDropIndex].ListIndex != aTargetMediaPresetWrapper.ListIndex)
			{
				iReorderInProgress = true;
				aSuccessAction.Invoke((int)iLastDropIndex);
				return;
			}
			aCancelAction.Invoke();
		}

		public List<IDraggableListItem<T>> MediaPresetWrappers
		{
			get { return iMediaPresetWrappers; }
			set { iMediaPresetWrappers = value; }
		}

		public bool ReorderInProgress
		{
			get { return iReorderInProgress; }
			set	{ iReorderInProgress = value;}
		}

		public bool ForwardPosYDirection
		{
			get { return iForwardPosYDirection; }
			set { iForwardPosYDirection = value; }
		}

		public bool ForwardDirection
		{
			get { return iForwardDirection; }
			set { iForwardDirection = value; }
		}
	}
}
