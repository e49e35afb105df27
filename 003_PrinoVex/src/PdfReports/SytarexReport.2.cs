/*
 * Static steps of SytarexReport that run as one block-numbered flow. Each step reads and writes
 * the caller's locals through ref parameters, then sets nextBlock to pick the block that runs
 * next, or sets returnMode (0, or 4 together with resumeBlock). Most steps handle one grid cell
 * inside a PdfGrid begin-cell-layout event: they move the graphics origin, fill or outline
 * e.Bounds and draw 7-point text, branching on e.CellIndex. The other steps walk
 * sytarexTypesColors by index, compare key year prefixes, re-sort that list by year, and set up
 * and start the async state machines for page and card drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using PrinoVex.Helpers;
using PrinoVex.Database.Models;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Color = Syncfusion.Drawing.Color;

namespace PrinoVex.PdfReports;
internal partial class SytarexReport
{
    /// <summary>
    /// Computes the cell centre from e.Bounds and moves the graphics origin there. For example,
    /// X=10 and Width=40 give centerX=30, and Y=100 and Height=20 give centerY=110. After this,
    /// drawing at the origin lands in the middle of the cell. The transform stays on the graphics
    /// until a later Restore.
    /// </summary>
    static void MoveOriginToCellCenter
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        bounds = e.Bounds;
        var X = bounds.X;
        bounds = e.Bounds;
        var Y = X + bounds.Width / 2;
        centerX = Y;
        bounds = e.Bounds;
        var Y0 = bounds.Y;
        bounds = e.Bounds;
        var Y1 = Y0 + bounds.Height / 2;
        centerY = Y1;
        graphics.TranslateTransform(centerX, centerY);
        // A rotation of 0 degrees leaves the axes unchanged, so only the translation has an
        // effect.
        graphics.RotateTransform(0);
        nextBlock = 31;
        return;
    }

    /// <summary>
    /// Resets the accumulated length to zero and continues at block 9. The returned list is always
    /// default, so results come back only through the ref parameters.
    /// </summary>
    static SortedList<string, SytarexTypes> 
      ResetLength(ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref SortedList<string, SytarexTypes> sytarexTypesColorsMM, ref float length, ref int i, ref int total, ref float offset, ref int r
      , SortedList<string, SytarexTypes> sytarexTypesColors, float sytarexYear, SytarexReport _this)
    {
        float num0 = 0;
        length = num0;
        nextBlock = 9;
        return default;
    }
    /// <summary>
    /// Draws the fixed two-line label, split at the embedded line break, in bold 7-point type
    /// inside textBounds with the current stringFormat. It then joins the other header labels at
    /// block 80.
    /// </summary>
    static void DrawEndScoreHeader
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color ,ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {
        graphics.DrawString("Eind\r\nscore", _this._PdfHelper.GetFont(7, PdfFontStyle.Bold), PdfBrushes.Black, textBounds, stringFormat);

        nextBlock = 80;
        return ;
    }
    /// <summary>
    /// Moves the origin to the top-left corner of the cell so that textBounds can be given relative
    /// to the cell.
    /// </summary>
    static void MoveOriginToCellCorner
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        bounds = e.Bounds;
        var x = bounds.X;
        bounds = e.Bounds;
        graphics.TranslateTransform
        (x,
         bounds.Y
        );

        graphics.RotateTransform(0);

        // A fresh PdfStringFormat is made per cell so that alignment set for one cell does not
        // carry into the next.
        stringFormat = new PdfStringFormat();

        // Cell 2 goes to block 35 (1*3+32); every other cell goes to block 32.
        nextBlock = (2 == e.CellIndex ? 1:0)*3 + 32;
        return ;
    }
    /// <summary>
    /// Header cell 0 goes to block 71 ((1 ? 0) + 71); every other cell goes to block 72.
    /// </summary>
    static void CheckFirstHeaderCell
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color, ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {

        nextBlock = (e.CellIndex == 0 ? 0:1)*1 + 71;
        return ;
    }

    /// <summary>
    /// Fills the whole cell with a solid light green. DrawRectangle with a brush fills rather than
    /// outlines. Continues at block 27, the same block FillCellRed goes to.
    /// </summary>
    static void FillCellGreen
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {

        color = Color.FromArgb(196, 215, 154);
        
        graphics.DrawRectangle(new PdfSolidBrush(color), e.Bounds);

        nextBlock = 27;
        return;
    }
    /// <summary>
    /// Draws the cell value's text in bold and ends the flow for this cell with returnMode 0.
    /// </summary>
    static void DrawHeaderValueAndRestore
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color, ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {
        graphics.DrawString(e.Value.ToString(), _this._PdfHelper.GetFont(7, PdfFontStyle.Bold), PdfBrushes.Black, textBounds, stringFormat);

        // Restore returns the graphics to its most recently saved state. This undoes the origin
        // translation, so the next cell is not drawn offset.
        graphics.Restore();
        returnMode = 0;

        return;
    }
    /// <summary>
    /// Draws e.Value in bold inside textBounds and continues at block 51. LeaveCellLayout and
    /// HandleCellError also send the flow to block 51, through resumeBlock.
    /// </summary>
    static void DrawBoldCellValue
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        graphics.DrawString(e.Value, _this._PdfHelper.GetFont(7, PdfFontStyle.Bold), PdfBrushes.Black, textBounds, stringFormat);

        nextBlock = 51;
        return;
    }
    /// <summary>
    /// Starts the index walk over sytarexTypesColors at 0 and goes to block 16. The returned int is
    /// always default.
    /// </summary>
    static int ResetIndex
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref int i, SortedList<string, SytarexTypes> sytarexTypesColors, float sytarexYear)
    {
        int num0 = 0;
        i = num0;
        nextBlock = 16;
        return default;
    }
    /// <summary>
    /// The inverted form ((c?1:0)-1)*-1*k+base gives base when c holds and base+k when it does not.
    /// Cells 0 to 14 go to block 43, and cell 15 and up go to block 50.
    /// </summary>
    static void CheckCellBelow15
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {

        nextBlock = ((e.CellIndex < 15 ? 1: 0 ) -1) * -1 *7 + 43;
        return ;
    }
    /// <summary>
    /// Header cell 16 goes to block 78; every other header cell goes to block 79.
    /// </summary>
    static void CheckLastHeaderCellText
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color, ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {

        nextBlock = ((16 == e.CellIndex ? 1: 0 ) -1) * -1 * 1 +78;
        return ;
    }
    /// <summary>
    /// Cells above 4 go to block 42. Cells 0 to 4 get ((0-1)*-1*8) added and go to block 50.
    /// </summary>
    static void CheckCellAbove4Wide
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        nextBlock = ((e.CellIndex > 4? 1: 0 ) -1)*-1*8 + 42;
        return;
    }
    /// <summary>
    /// Header cell 16 goes to block 60 for its own fill; every other header cell goes to block 61.
    /// </summary>
    static void CheckLastHeaderCellFill
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color, ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {

        nextBlock = ((16 == e.CellIndex? 1: 0) -1)*-1*1 + 60;
        return;
    }
    /// <summary>
    /// Leaves through returnMode 4 and records block 51 as the place to resume. This is the same
    /// exit HandleCellError takes after it logs a failure.
    /// </summary>
    static void LeaveCellLayout
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        returnMode = 4;
        resumeBlock = 51;
        return;
    }
    /// <summary>
    /// Cell 4 goes to block 40; every other cell goes to block 41.
    /// </summary>
    static void CheckCell4
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {

        nextBlock = ((4 == e.CellIndex ? 1: 0 ) -1)* -1 * 1 + 40;
        return ;
    }
    /// <summary>
    /// Moves to the next entry and loops while entries remain. While i &lt; Count the result is
    /// 1*-7+11 = 4, which loops back; once i reaches Count the result is 11. For example, with
    /// Count 3 and i going from 2 to 3, the next block is 11.
    /// </summary>
    static SortedList<string, SytarexTypes> 
      AdvanceIndex(ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref SortedList<string, SytarexTypes> sytarexTypesColorsMM, ref float length, ref int i, ref int total, ref float offset, ref int r
      , SortedList<string, SytarexTypes> sytarexTypesColors, float sytarexYear, SytarexReport _this)
    {
        i = i + 1;
        nextBlock = ( i < sytarexTypesColors.Count ? 1:0 )* -7 + 11;
        return default;
    }
    /// <summary>
    /// Builds a copy of sytarexTypesColors ordered by the integer before the first '_' in each key.
    /// For example, "2021_b" sorts before "2023_a". The comparer is also handed back through
    /// keyComparer.
    /// </summary>
    static SortedList<string, SytarexTypes> 
      SortByYear(ref int nextBlock, ref int returnMode, ref int resumeBlock
       , ref Comparer<string> keyComparer
       , SortedList<string, SytarexTypes> sytarexTypesColors)
    {
        // The comparer treats keys with the same year prefix as equal. SortedList rejects keys
        // that compare equal, so two entries for one year make the constructor throw
        // ArgumentException. A prefix that is not an integer makes int.Parse throw
        // FormatException.
        var keyComparer1 = Comparer<string>.Create((left, right) => int.Parse(left.Split('_')[0]).CompareTo(int.Parse(right.Split('_')[0])));
        keyComparer = keyComparer1;
        var sytarexTypesColorsMM = new SortedList<string, SytarexTypes>(sytarexTypesColors, keyComparer);

        returnMode = 0;
        return sytarexTypesColorsMM;
    }
    /// <summary>
    /// Lowers the cell text font size by one point. Because condition is set to true just before
    /// the branch, the branch always picks block 46 (0*1+46).
    /// </summary>
    static void ReduceFontSize
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {

        condition = true;
        cellsTextFontSize = cellsTextFontSize - 1;
        nextBlock = (condition ? 0:1)*1 + 46;
        return;
    }
    /// <summary>
    /// Copies the arguments into the state machine, creates a fresh AsyncTaskMethodBuilder and
    /// starts it. Start runs the machine synchronously up to its first incomplete await. The
    /// returned task is the builder's Task, which completes when the machine finishes.
    /// </summary>
    static Task 
      StartDrawPageAsync(ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref zo stateMachine, SytarexReport __this, PdfDocument pdfDocument, float yOffSet, PdfSection pdfSection, PdfPage pdfPage, int sytarexYear)
    {
        stateMachine.__builder = AsyncTaskMethodBuilder.Create();
        stateMachine.__this = __this;
        stateMachine.pdfDocument = pdfDocument;
        stateMachine.yOffSet = yOffSet;
        stateMachine.pdfSection = pdfSection;
        stateMachine.pdfPage  = pdfPage;
        stateMachine.sytarexYear  = sytarexYear;
        stateMachine.__cachedYield = -1;

        // The state machine is passed by ref, so Start works on the caller's copy. The fields must
        // all be set before this call, because the first part of the machine's work runs inside
        // it.
        stateMachine.__builder.Start(ref stateMachine);
        Task task = stateMachine.__builder.Task;
        returnMode = 0;
        return task;
    }

    /// <summary>
    /// Draws e.Value in the regular 7-point font and then restores the saved graphics state so the
    /// cell's transform does not leak out. It ends with returnMode 0.
    /// </summary>
    static void DrawRegularCellValueAndRestore
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        graphics.DrawString(e.Value, _this._PdfHelper.GetFont(7, PdfFontStyle.Regular), PdfBrushes.Black, textBounds, stringFormat);

        graphics.Restore();
        returnMode = 0;

        return;
    }
    /// <summary>
    /// i must be within 0..Count-1, or ElementAt throws. float.Parse throws FormatException if the
    /// part before '_' is not a number. The returned int is always default; the result comes back
    /// through nextBlock.
    /// </summary>
    static int 
      CompareKeyYear(ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref int i, SortedList<string, SytarexTypes> sytarexTypesColors, float sytarexYear)
    {
        // Reads the part of the i-th key before '_' as a float and compares it with sytarexYear. A
        // later year goes to block 15, an equal or earlier year to block 14. For example, key
        // "2024_A" with sytarexYear 2023 gives 15.
        int num0 = (float.Parse(sytarexTypesColors.Keys.ElementAt(i).Split('_').ElementAt(0)) > sytarexYear ? 1:0 )*1 + 14;
        nextBlock = num0;
        return default;
    }
    /// <summary>
    /// Cell 3 goes to block 35 (1*2+33), the same block MoveOriginToCellCorner picks for cell 2.
    /// Every other cell goes to block 33.
    /// </summary>
    static void CheckCell3
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {

        nextBlock = (3 == e.CellIndex ? 1: 0 ) *2 + 33;
        return;
    }
    /// <summary>
    /// Same start-up as StartDrawPageAsync but with a float-returning builder, so the caller awaits
    /// a Task&lt;float&gt; produced by the card drawing.
    /// </summary>
    static Task<float> 
      StartDrawSytarexCardAsync(ref int nextBlock, ref int returnMode, ref int resumeBlock
        , ref zp stateMachine, SytarexReport __this, PdfPage page, float yOffset, SytarexTypes sytarexType, SytarexCards sytarexCard, int sytarexYear)
    {
        stateMachine.__builder =  AsyncTaskMethodBuilder<float>.Create();
        stateMachine.__this =    __this;
        stateMachine.page =      page;
        stateMachine.yOffset =   yOffset;
        stateMachine.sytarexType =   sytarexType;
        stateMachine.sytarexCard =   sytarexCard;
        stateMachine.sytarexYear =   sytarexYear;
        stateMachine.__cachedYield = -1;

        // Start runs synchronously until the first incomplete await, so every field assigned above
        // must be in place before this point.
        stateMachine.__builder.Start(ref stateMachine);
        Task<float> task = stateMachine.__builder.Task;
        returnMode = 0;
        return task;

    }
    
    /// <summary>
    /// Fills the header cell red and continues at block 62, the shared block after every header
    /// fill.
    /// </summary>
    static void FillHeaderCellRed
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color ,ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {
        graphics.DrawRectangle(PdfBrushes.Red, e.Bounds);
        nextBlock = 62;
        return ;
    }
    /// <summary>
    /// Fills the body cell red and continues at block 27, the same block FillCellGreen goes to.
    /// </summary>
    static void FillCellRed
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        graphics.DrawRectangle(PdfBrushes.Red, e.Bounds);

        nextBlock = 27;
        return;
    }
    /// <summary>
    /// Outlines the cell with a 1-point black pen. Cells above 4 then go to block 28, and cells 0
    /// to 4 go to block 30.
    /// </summary>
    static void DrawCellBorder
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {

        pen = new PdfPen(PdfBrushes.Black, 1);
        graphics.DrawRectangle(pen, e.Bounds);

        nextBlock = ((e.CellIndex > 4 ? 1: 0 ) -1) * -1 * 2 + 28;
        return;
    }
    /// <summary>
    /// Header cells above 4 go to block 55; header cells 0 to 4 go to block 57.
    /// </summary>
    static void CheckHeaderCellAbove4
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color, ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {

        nextBlock = ((e.CellIndex > 4 ? 1: 0 ) -1) * -1 * 2 + 55;
        return;
    }
    /// <summary>
    /// Cells 0 to 15 go to block 29; cell 16 and up go to block 30.
    /// </summary>
    static void CheckCellBelow16
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {

        nextBlock = ((e.CellIndex < 16 ? 1: 0 ) -1) * -1 * 1 + 29;
        return;
    }
    /// <summary>
    /// Runs when drawing a cell fails. It keeps the exception in caughtException and logs it. It
    /// then still draws e.Value in the regular font so the cell is not left empty, and leaves
    /// through returnMode 4 to resume at block 51.
    /// </summary>
    static void HandleCellError
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        var caughtException1 = exception;
        caughtException = caughtException1;

        _this._Log.LogError(caughtException , "Unable to update row in SytarexReport pdf.");
        graphics.DrawString(e.Value, _this._PdfHelper.GetFont(7, PdfFontStyle.Regular), PdfBrushes.Black, textBounds, stringFormat);

        returnMode = 4;
        resumeBlock = 51;
        return;
    }
    /// <summary>
    /// Sets text to be centred vertically and resets textBounds to an empty rectangle so a later
    /// step can size it. Cells above 4 go to block 36, and cells 0 to 4 go to block 38.
    /// </summary>
    static void CenterTextVertically
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        stringFormat.LineAlignment = PdfVerticalAlignment.Middle;
        textBounds = new RectangleF();

        nextBlock = ((e.CellIndex > 4? 1: 0 ) -1) * -1 * 2 + 36;
        return;
    }
    /// <summary>
    /// Header cells 0 to 14 go to block 76; header cell 15 and up go to block 77.
    /// </summary>
    static void CheckHeaderCellBelow15
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color ,ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {
        nextBlock = ((e.CellIndex < 15 ? 1: 0 ) -1) * -1 * 1 + 76;
        return ;
    }
    /// <summary>
    /// Fills the header cell yellow and continues at the shared block 62.
    /// </summary>
    static void FillHeaderCellYellow
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color, ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {
        
        graphics.DrawRectangle(PdfBrushes.Yellow, e.Bounds);
        nextBlock = 62;
        return ;
    }
    /// <summary>
    /// Fills the header cell black and continues at the shared block 62.
    /// </summary>
    static void FillHeaderCellBlack(ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color, ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {
        graphics.DrawRectangle(PdfBrushes.Black, e.Bounds);
        nextBlock = 62;
        return ;
    }
    /// <summary>
    /// Draws the fixed two-line bold label, split at the embedded line break, and goes to block 80
    /// like the other fixed header labels.
    /// </summary>
    static void DrawInfixHeader
      (ref int nextBlock, ref int returnMode, ref int resumeBlock
      , ref PdfGraphics graphics, ref Color color, ref Color secondColor, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize
      , PdfGridBeginCellLayoutEventArgs e, string text, SytarexReport _this)
    {
        graphics.DrawString("Tussen-\r\nvoegsel", _this._PdfHelper.GetFont(7, PdfFontStyle.Bold), PdfBrushes.Black, textBounds, stringFormat);
        nextBlock = 80;
        return ;
    }
    /// <summary>
    /// Cells 0 to 9 go to block 22; cell 10 and up go to block 23.
    /// </summary>
    static void CheckCellBelow10
      (ref int nextBlock, ref int returnMode, ref int resumeBlock, Exception exception
      , ref PdfGraphics graphics, ref Color color, ref PdfPen pen, ref RectangleF bounds, ref float centerX, ref float centerY
      , ref PdfStringFormat stringFormat, ref RectangleF textBounds, ref int cellsTextFontSize, ref bool condition
      , ref Exception caughtException, PdfGridBeginCellLayoutEventArgs e, SytarexReport _this)
    {
        
        nextBlock = ((e.CellIndex < 10 ? 1: 0 ) -1) * -1 * 1 + 22;
        return ;
    }
}
