/*
 * A ListView subclass that adds cell-level navigation on top of row selection. A selection change
 * stores the selected row in RowIndex, paints that row in system highlight colours and resets
 * every other row. A left click on a list with a selection stores the column under the pointer in
 * ColIndex. MoveCell turns an arrow or Return key into a synthetic left click at the neighbouring
 * cell's top-left corner, so keys and mouse share the same OnMouseClick column path. WndProc
 * focuses the list on scroll or wheel input and refreshes it when a scroll ends.
 */
using System;
using System.Runtime.InteropServices;

namespace BelvaVex
{
    public class CustomListView : System.Windows.Forms.ListView
    {
        /// <summary>
        /// ウィンドウに水平スクロールバーが表示されていることをオブジェクトに通知するWindowsメッセージ
        /// </summary>
        private const int WM_HSCROLL = 0x0114;
        /// <summary>
        /// ウィンドウに垂直スクロールバーが表示されていることをオブジェクトに通知するWindowsメッセージ
        /// </summary>
        private const int WM_VSCROLL = 0x0115;
        /// <summary>
        /// オブジェクトの再描画を通知するWindowsメッセージ
        /// </summary>
        private const int WM_PAINT = 0x000F;
        /// <summary>
        /// マウスのホイールが回転したことをウィンドウに通知するWindowsメッセージ
        /// </summary>
        private const int WM_MOUSEWHEEL = 0x020A;

        /// <summary>
        /// オブジェクトの上方向へ移動する
        /// </summary>
        private const int SB_LINEUP = 0;
        /// <summary>
        /// オブジェクトの左方向へ移動する
        /// </summary>
        private const int SB_LINELEFT = 0;
        /// <summary>
        /// オブジェクトの下方向へ移動する
        /// </summary>
        private const int SB_LINEDOWN = 1;
        /// <summary>
        /// オブジェクトの右方向へ移動する
        /// </summary>
        private const int SB_LINERIGHT = 1;
        /// <summary>
        /// オブジェクトの一画面を上方向へ移動する
        /// </summary>
        private const int SB_PAGEUP = 2;
        /// <summary>
        /// オブジェクトの一画面を左方向へ移動する
        /// </summary>
        private const int SB_PAGELEFT = 2;
        /// <summary>
        /// オブジェクトの一画面を下方向へ移動する
        /// </summary>
        private const int SB_PAGEDOWN = 3;
        /// <summary>
        /// オブジェクトの一画面を右方向へ移動する
        /// </summary>
        private const int SB_PAGERIGHT = 3;
        /// <summary>
        /// スクロールボックスのドラッグを終了した位置へ移動する
        /// </summary>
        private const int SB_THUMBPOSITION = 4;
        /// <summary>
        /// スクロールボックスをドラッグ中
        /// </summary>
        private const int SB_THUMBTRACK = 5;
        /// <summary>
        /// オブジェクトの最上部へ移動する
        /// </summary>
        private const int SB_TOP = 6;
        /// <summary>
        /// オブジェクトの最左方へ移動する
        /// </summary>
        private const int SB_LEFT = 6;
        /// <summary>
        /// オブジェクトの最下部へ移動する
        /// </summary>
        private const int SB_BOTTOM = 7;
        /// <summary>
        /// オブジェクトの最右方へ移動する
        /// </summary>
        private const int SB_RIGHT = 7;
        /// <summary>
        /// オブジェクトのスクロール処理を終了する
        /// </summary>
        private const int SB_ENDSCROLL = 8;

        /// <summary>
        /// スクロールステータス
        /// </summary>
        private static int _state = 0;

        /// <summary>
        /// オブジェクトにメッセージを送信する
        /// </summary>
        /// <param name="hWnd">オブジェクトのハンドル</param>
        /// <param name="wMsg">メッセージ</param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns>オブジェクトメッセージに対する処理結果</returns>
        [DllImport("user32", EntryPoint = "SendMessageA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int SendMessage([In()] System.IntPtr hWnd, int wMsg, int wParam, IntPtr lParam);

        /// <summary>
        /// 編集状態を取得、設定します。
        /// </summary>
        private bool _editing = false;

        /// <summary>
        /// 編集状態を取得、設定します。
        /// </summary>
        public bool Editing
        {
            get
            {
                return _editing;
            }
            set
            {
                _editing = value;
            }
        }

        private bool[] _editableCol;

        /// <summary>
        /// リストビューの各列の編集可能/不可能状態を取得、設定します。
        /// </summary>
        public bool[] EditableCol
        {
            get
            {
                return _editableCol;
            }
            set
            {
                _editableCol = value;
            }
        }

        /// <summary>
        /// リストビューの現在選択中の列を取得、設定します。
        /// </summary>
        private int _colIndex = -1;
        /// <summary>
        /// -1 means no column is chosen. A selection change resets it to -1, and a left click made
        /// while something is selected sets it to 0 or to the matched column.
        /// </summary>
        public int ColIndex
        {
            get
            {
                return _colIndex;
            }
            set
            {
                _colIndex = value;
            }
        }

        /// <summary>
        /// リストビューの現在選択中の行を取得、設定します。
        /// </summary>
        private int _rowIndex = -1;
        /// <summary>
        /// Holds the index of the first selected item, or -1 when nothing is selected.
        /// </summary>
        public int RowIndex
        {
            get
            {
                return _rowIndex;
            }
            set
            {
                _rowIndex = value;
            }
        }

        /// <summary>
        /// Wndプロシージャ
        /// </summary>
        /// <param name="m">メッセージ</param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Every message reaches base.WndProc after these cases, which only add focus and
            // refresh behaviour.
            switch (m.Msg)
            {
                // Paint messages get no extra handling.
                case WM_PAINT:
                    break;
                case WM_MOUSEWHEEL:
                    // Wheel and scroll input give the list keyboard focus.
                    this.Focus();
                    break;
                case WM_HSCROLL:
                    this.Focus();
                    // The low word of WParam holds the scroll code. When a scroll ends the list is
                    // refreshed, unless the preceding code was SB_THUMBPOSITION; a thumb drag that
                    // ends with THUMBPOSITION and then ENDSCROLL skips the refresh.
                    if ((m.WParam.ToInt32() & 0xFFFF) == SB_ENDSCROLL)
                    {
                        if (_state != SB_THUMBPOSITION)
                        {
                            this.Refresh();
                        }
                    }
                    // The latest scroll code is kept in the static _state, which every
                    // CustomListView instance shares for both scroll directions.
                    _state = m.WParam.ToInt32() & 0xFFFF;
                    break;
                case WM_VSCROLL:
                    this.Focus();
                    if ((m.WParam.ToInt32() & 0xFFFF) == SB_ENDSCROLL)
                    {
                        if (_state != SB_THUMBPOSITION)
                        {
                            this.Refresh();
                        }
                    }
                    _state = m.WParam.ToInt32() & 0xFFFF;
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// マウスのクリックと同時に発生させるイベント
        /// </summary>
        /// <param name="e">イベントに付随するパラメータ</param>
        protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            // Only left clicks on a list with a selection update ColIndex, and other clicks go
            // straight to the base handler.
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
            {
                base.OnMouseClick(e);
                return;
            }

            if (this.SelectedItems.Count == 0)
            {
                base.OnMouseClick(e);
                return;
            }

            try
            {
                // HitTest works in client coordinates, which both real clicks and MoveCell's
                // synthetic clicks supply.
                System.Windows.Forms.ListViewHitTestInfo info = this.HitTest(e.X, e.Y);
                // The column defaults to 0, which stays when the point hits no sub-item or the
                // items have a single column.
                _colIndex = 0;
                if(info.SubItem != null)
                {
                    if (1 < this.SelectedItems[0].SubItems.Count)
                    {
                        for (int i = 0; i < this.SelectedItems[0].SubItems.Count;i++ )
                        {
                            // The column is found by matching the left edge of the hit sub-item
                            // against the sub-items of the first selected item. A hit in column 2
                            // of any row therefore sets ColIndex to 2, since every row shares the
                            // same column edges.
                            if (info.SubItem.Bounds.Left == this.SelectedItems[0].SubItems[i].Bounds.Left)
                            {
                                _colIndex = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        _colIndex = 0;
                    }
                }
            }
            catch
            {
            }

            // The base handler runs after ColIndex is set, so MouseClick subscribers read the new
            // column.
            base.OnMouseClick(e);
        }

        /// <summary>
        /// SelectedIndexChangedと同時に発生させるイベント
        /// </summary>
        /// <param name="e">イベントに付随するパラメータ</param>
        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            try
            {
                // Both indexes are cleared first, so an empty selection leaves them at -1.
                _rowIndex = -1;
                _colIndex = -1;

                // Every row is reset to the default window colours before the selected row is
                // repainted, so only one row carries the highlight.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    this.Items[i].BackColor = System.Drawing.SystemColors.Window;
                    this.Items[i].ForeColor = System.Drawing.SystemColors.WindowText;
                }

                if (this.SelectedItems.Count == 0)
                {
                    return;
                }
                // When several items are selected, only the first one is tracked and highlighted.
                _rowIndex = this.SelectedItems[0].Index;

                this.SelectedItems[0].BackColor = System.Drawing.SystemColors.Highlight;
                this.SelectedItems[0].ForeColor = System.Drawing.SystemColors.HighlightText;

                if (0 < this.Items.Count)
                {
                    // The selected row is scrolled into view.
                    this.EnsureVisible(_rowIndex);
                }
            }
            catch
            {
            }
            finally
            {
                // 選択が空になった場合も SelectedIndexChanged イベントを発生させる
                base.OnSelectedIndexChanged(e);
            }
        }

        /// <summary>
        /// ListViewのセル移動操作を行うメソッド
        /// </summary>
        /// <param name="col">ListViewの列位置</param>
        /// <param name="row">ListViewの行位置</param>
        /// <param name="keyCode">キー入力コード</param>
        public void MoveCell(int col, int row, System.Windows.Forms.Keys keyCode)
        {
            try
            {
                // -1 marks that no target was found. It stays so when no branch applies, such as
                // an unrelated key or Right on the last column, and then no click is sent.
                int x = -1;
                int y = -1;

                if (keyCode == System.Windows.Forms.Keys.Up)
                {
                    if (0 < row)
                    {
                        // The view scrolls one line up when the target cell would sit above the
                        // control's top. Bounds and ClientRectangle are both client-relative.
                        if (this.Items[row - 1].SubItems[col].Bounds.Top - this.Items[row - 1].Bounds.Height < this.ClientRectangle.Top)
                        {
                            // With rows 17 pixels high, a target top of 10 gives 10 - 17 = -7,
                            // which is above the client top of 0, so the list scrolls one line up.
                            // The target bounds are read after scrolling, so the click lands where
                            // the cell now is.
                            SendMessage(this.Handle, WM_VSCROLL, SB_LINEUP, System.IntPtr.Zero);
                        }
                        x = this.Items[row - 1].SubItems[col].Bounds.Left;
                        y = this.Items[row - 1].SubItems[col].Bounds.Top;
                    }
                    else
                    {
                        // At row 0 the move up stays on the same cell.
                        x = this.Items[0].SubItems[col].Bounds.Left;
                        y = this.Items[0].SubItems[col].Bounds.Top;
                    }
                }
                else if (keyCode == System.Windows.Forms.Keys.Down)
                {
                    if (row < this.Items.Count - 1)
                    {
                        // The list scrolls one line down when the target row's bottom edge lies
                        // past the bottom of the client area.
                        if (this.Items[row + 1].SubItems[col].Bounds.Bottom > this.ClientRectangle.Bottom)
                        {
                            SendMessage(this.Handle, WM_VSCROLL, SB_LINEDOWN, System.IntPtr.Zero);
                        }
                        x = this.Items[row + 1].SubItems[col].Bounds.Left;
                        y = this.Items[row + 1].SubItems[col].Bounds.Top;
                    }
                    else
                    {
                        // On the last row the move down stays on the same cell.
                        x = this.Items[row].SubItems[col].Bounds.Left;
                        y = this.Items[row].SubItems[col].Bounds.Top;
                    }
                }
                else if (keyCode == System.Windows.Forms.Keys.Return || keyCode == System.Windows.Forms.Keys.Right)
                {
                    // Return and Right move one column to the right, and on the last column they
                    // produce no click.
                    if (col < this.Items[row].SubItems.Count - 1)
                    {
                        x = this.Items[row].SubItems[col + 1].Bounds.Left;
                        y = this.Items[row].SubItems[col + 1].Bounds.Top;
                    }
                }
                else if (keyCode == System.Windows.Forms.Keys.Left)
                {
                    // Left moves one column to the left but not below column 1: from column 2 it
                    // goes to column 1, and columns 1 and 0 stay where they are.
                    if (1 < col)
                    {
                        x = this.Items[row].SubItems[col - 1].Bounds.Left;
                        y = this.Items[row].SubItems[col - 1].Bounds.Top;
                    }
                    else
                    {
                        x = this.Items[row].SubItems[col].Bounds.Left;
                        y = this.Items[row].SubItems[col].Bounds.Top;
                    }
                }

                if ((0 <= x) && (0 <= y))
                {
                    // The synthetic single click at the target cell's corner runs OnMouseClick,
                    // which recomputes ColIndex and raises MouseClick.
                    System.Windows.Forms.MouseEventArgs e = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x, y, 0);
                    OnMouseClick(e);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// ListViewのスクロール操作を行うメソッド
        /// </summary>
        public void Ensure()
        {
            if (0 < this.Items.Count)
            {
                // Scrolls the stored row into view, and a list with no items is left alone.
                this.EnsureVisible(_rowIndex);
            }
        }
    }
}
