/*
 * Turns sales and payment data into OxyPlot models for a four-slice payment pie chart and a small
 * smoothed area chart. For the area chart, GetMiniAreaPlotModel passes the raw blocks to
 * GetSourceForRangeType, which buckets them into numbered x slots by hour, weekday, day of month
 * or day of a date range. GetMiniAreaSeries then fits a spline through those slots, and
 * Interpolate resamples it eight times per interval. The x axis is sized from the largest slot
 * number and the y axis from the peak of the resampled curve, and GetMiniPlotModel joins them with
 * the series. Each call builds new models, and the class declares no fields.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using MathNet.Numerics;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using Series = OxyPlot.Series.Series;

namespace Cydevel.Core.Features.Statistics.OxyPlot
{
    public sealed class PlotManager : NotifyObject
    {
        /// <summary>
        /// Pie Chart construct
        /// </summary>
        /// <param name="payment">Payment data</param>
        /// <returns>Complete Plot Model</returns>
        public PlotModel GetPieSlicesPlotModel(PaymentData payment)
        {
            PlotModel pieSeriesChartModel = new PlotModel();
            pieSeriesChartModel.Series.Add(GetSliceSeries(payment));
            return pieSeriesChartModel;
        }

        /// <summary>
        /// startDate and finishDate are read only for ByDateRange.
        /// </summary>
        public PlotModel GetMiniAreaPlotModel(List<GraphSeriesBlock> source, SalesRangeType type, DateTime startDate, DateTime finishDate)
        {
            List<PlotSeriesBlock> plotSource = GetSourceForRangeType(source, type, startDate, finishDate, out double maxXValue);
            Axis xAxis = GetMiniXLinearAxis(maxXValue);
            AreaSeries areaSeries = GetMiniAreaSeries(plotSource);
            // The y axis is sized from the resampled curve, whose peaks can exceed the raw bucket
            // values; a curve that never rises above zero falls back to 10 so the axis still has a
            // usable range.
            Axis yAxis = GetMiniYLinearAxis(areaSeries.Points.Max(t => t.Y) <= 0 ? 10 : areaSeries.Points.Max(t => t.Y));
            return GetMiniPlotModel(xAxis, yAxis, areaSeries);
        }

        private List<PlotSeriesBlock> GetSourceForRangeType(List<GraphSeriesBlock> source, SalesRangeType type, DateTime startDate, DateTime finishDate, out double maxXValue)
        {
            List<PlotSeriesBlock> resultList = new List<PlotSeriesBlock>();
            // now is used only by Month, which lays out the days of the current calendar month
            // whatever startDate and finishDate are.
            var now = DateTime.Now;
            switch (type)
            {
                // Hourly cases keep one slot per hour, 0 to 23. Only the first block for each hour
                // counts, so later blocks for the same hour are ignored, and an hour with no block
                // gets 0. The x value always ends up equal to the hour.
                case SalesRangeType.Today:

                    for (int i = 0; i < 24; i++)
                    {
                        resultList.Add(new PlotSeriesBlock
                        {
                            Price = source.FirstOrDefault(t => t.Date.Hour == i)?.Price ?? decimal.Zero,
                            Date = source.FirstOrDefault(t => t.Date.Hour == i)?.Date.Hour ?? i
                        });
                    }

                    break;
                case SalesRangeType.Yesterday:

                    for (int i = 0; i < 24; i++)
                    {
                        resultList.Add(new PlotSeriesBlock
                        {
                            Price = source.FirstOrDefault(t => t.Date.Hour == i)?.Price ?? decimal.Zero,
                            Date = source.FirstOrDefault(t => t.Date.Hour == i)?.Date.Hour ?? i
                        });
                    }

                    break;
                // Slot i takes the first block whose GetRussianDayOfWeek result is i. The ?. makes
                // the DayOfWeek comparison null when none matches, so x falls back to i and the
                // price to zero.
                case SalesRangeType.Week:

                    for (int i = 0; i < 7; i++)
                    {
                        resultList.Add(new PlotSeriesBlock
                        {
                            Price = source.FirstOrDefault(t => t.Date.DayOfWeek.GetRussianDayOfWeek() == i)?.Price ?? decimal.Zero,
                            Date = source.FirstOrDefault(t => t.Date.DayOfWeek.GetRussianDayOfWeek() == i)?.Date.DayOfWeek != null ? source.FirstOrDefault(t => t.Date.DayOfWeek.GetRussianDayOfWeek() == i).Date.DayOfWeek.GetRussianDayOfWeek() : i
                        });
                    }

                    break;
                case SalesRangeType.Month:

                    // There is one slot per day number, for example 28 slots with x from 1 to 28
                    // for a non-leap February. Blocks match by day number alone, so day 5 of any
                    // month fills slot 5.
                    for (int i = 1; i <= DateTime.DaysInMonth(now.Year, now.Month); i++)
                    {
                        resultList.Add(new PlotSeriesBlock
                        {
                            Price = source.FirstOrDefault(t => t.Date.Day == i)?.Price ?? decimal.Zero,
                            Date = source.FirstOrDefault(t => t.Date.Day == i)?.Date.Day ?? i
                        });
                    }

                    break;
                case SalesRangeType.ByDate:

                    for (int i = 0; i < 24; i++)
                    {
                        resultList.Add(new PlotSeriesBlock
                        {
                            Price = source.FirstOrDefault(t => t.Date.Hour == i)?.Price ?? decimal.Zero,
                            Date = source.FirstOrDefault(t => t.Date.Hour == i)?.Date.Hour ?? i
                        });
                    }

                    break;
                case SalesRangeType.ByDateRange:

                    // Only the date parts are subtracted, so totalDays is a whole number. A finish
                    // before the start gives a negative value and takes the hourly branch.
                    TimeSpan timeSpan = finishDate.Date - startDate.Date;
                    double totalDays = timeSpan.TotalDays;
                    if (totalDays < 1d)
                    {
                        for (int i = 0; i < 24; i++)
                        {
                            resultList.Add(new PlotSeriesBlock
                            {
                                Price = source.FirstOrDefault(t => t.Date.Hour == i)?.Price ?? decimal.Zero,
                                Date = source.FirstOrDefault(t => t.Date.Hour == i)?.Date.Hour ?? i
                            });
                        }
                    }
                    else if (totalDays < 4d)
                    {
                        // One- to three-day spans place zero points between the daily totals.
                        // Traced: one day gives 0,v0,0,v1,0 at x 0 to 4; two days give
                        // v0,0,v1,0,v2 at x 0 to 4; three days give v0,v1,0,v2,0,v3 at x 0 to 5.
                        // Every short span therefore has at least five points.
                        int slot = 0;

                        for (DateTime day = startDate.Date; day <= finishDate.Date; day = day.AddDays(1d))
                        {
                            // The slot == 2, 3 and 4 tests hold for any span length, so which
                            // zeros appear depends on which slots each span reaches before the
                            // test, as traced above.
                            if (((int)totalDays == 1 && slot == 0) || slot == 2 || slot == 4 || ((int)totalDays == 2 && slot == 1) || slot == 3 || ((int)totalDays == 3 && slot == 2))
                            {
                                resultList.Add(new PlotSeriesBlock
                                {
                                    Price = decimal.Zero,
                                    Date = slot
                                });

                                slot++;
                            }

                            // Unlike the hourly cases, all blocks of a day are summed here.
                            decimal value = source.Where(t => t.Date.Date == day.Date).Sum(t => t.Price);
                            resultList.Add(new PlotSeriesBlock
                            {
                                Price = value,
                                Date = slot
                            });

                            slot++;
                            // For a one-day span the loop leaves the last real value at 3 and slot
                            // at 4, so one more zero closes the series at 4 and the curve falls
                            // back to the baseline.
                            if ((int)totalDays == 1 && slot == 4)
                            {
                                resultList.Add(new PlotSeriesBlock
                                {
                                    Price = decimal.Zero,
                                    Date = slot
                                });
                            }
                        }
                    }
                    else if (totalDays >= 4d)
                    {
                        // Each calendar day in the range gets one summed slot, with x starting at
                        // 0. For example, a four-day difference covers five days and gives x 0 to
                        // 4.
                        int slot = 0;

                        for (DateTime day = startDate.Date; day <= finishDate.Date; day = day.AddDays(1d))
                        {
                            resultList.Add(new PlotSeriesBlock
                            {
                                Price = source.Where(t => t.Date.Date == day.Date).Sum(t => t.Price),
                                Date = slot
                            });

                            slot++;
                        }
                    }

                    break;
                // Unselected leaves the list empty, and Max below throws InvalidOperationException
                // on an empty sequence, so this method needs one of the other kinds.
                case SalesRangeType.Unselected:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // Every case builds distinct x values in ascending order, so the sort keeps that
            // order. Interpolate depends on it when it steps from each x to the next.
            maxXValue = resultList.Max(t => t.Date);
            resultList.Sort((a, b) => a.Date.CompareTo(b.Date));
            return resultList;
        }

        private AreaSeries GetMiniAreaSeries(List<PlotSeriesBlock> source)
        {
            AreaSeries areaSeries = new AreaSeries();

            areaSeries.StrokeThickness = 2.0;
            areaSeries.LineStyle = LineStyle.Solid;
            areaSeries.Color = OxyColor.Parse("#F04B56");
            areaSeries.Color2 = OxyColors.Transparent;
            areaSeries.Fill = OxyColor.FromArgb(128, 240, 76, 76);
            areaSeries.DataFieldX2 = "X";
            // ConstantY2 = 0 makes y = 0 the lower edge of the area, so the half-transparent fill
            // runs from the curve down to the baseline.
            areaSeries.ConstantY2 = 0.0;

            var sourceX = source.Select(t => t.Date).ToArray();
            var sourceY = source.Select(t => (double)t.Price).ToArray();
            // The spline passes through every bucket value. Interpolate then samples it densely,
            // so the area is drawn as a smooth curve rather than straight segments.
            var points = Interpolate(source, MathNet.Numerics.Interpolate.CubicSplineRobust(sourceX, sourceY));

            areaSeries.Points.AddRange(points);
            return areaSeries;
        }

        private static List<DataPoint> Interpolate(List<PlotSeriesBlock> source, MathNet.Numerics.Interpolation.IInterpolation spline)
        {
            double[] sourceXAxis = source.Select(t => t.Date).ToArray();
            // Each interval between neighbouring x values gets eight samples. With 24 hourly slots
            // that is 23 × 8 = 184 points, spaced 0.125 apart.
            double[] xAxis = new double[(sourceXAxis.Length - 1) * 8];

            for (int i = 0; i < sourceXAxis.Length - 1; ++i)
            {
                double step = (sourceXAxis[i + 1] - sourceXAxis[i]) / 8;
                for (int j = 0; j < 8; ++j)
                {
                    xAxis[i * 8 + j] = sourceXAxis[i] + j * step;
                }
            }
            // The final sample would otherwise be the last interval's start plus seven steps
            // (22.875 in the hourly case). It is overwritten with the last x (23), so the curve
            // reaches the final slot.
            xAxis[xAxis.Length - 1] = sourceXAxis[sourceXAxis.Length - 1];

            List<DataPoint> resultData = new List<DataPoint>();
            foreach (var x in xAxis)
            {
                double yValue = spline.Interpolate(x);
                // The spline can dip below zero next to a zero slot, and clamping keeps the area
                // above the baseline.
                resultData.Add(new DataPoint(x, yValue < 0 ? 0 : yValue));
            }

            return resultData;
        }

        private Axis GetMiniYLinearAxis(double maxValue)
        {
            // This adds ten percent headroom above the peak, so a peak of 500 gives a fixed range
            // of 0 to 550. The Absolute bounds and IsZoomEnabled = false keep that range from
            // being panned or zoomed.
            return new LinearAxis
            {
                Position = AxisPosition.Left,
                Maximum = maxValue + maxValue / 10d,
                AbsoluteMaximum = maxValue + maxValue / 10d,
                Minimum = 0.0,
                AbsoluteMinimum = 0.0,
                AxislineColor = OxyColor.FromArgb(138, 0, 0, 0),
                TextColor = OxyColor.FromArgb(138, 0, 0, 0),
                TicklineColor = OxyColor.FromArgb(0, 0, 0, 0),
                MinorTicklineColor = OxyColors.Automatic,
                MajorGridlineStyle = LineStyle.Solid,
                MajorStep = (maxValue / 5).FloorTo(10),
                IsZoomEnabled = false,
                IsAxisVisible = false,
            };
        }

        private Axis GetMiniXLinearAxis(double maxXValue)
        {
            // A maximum below 0.1 is raised to 1, so the range from 0 to the maximum never has
            // zero width.
            return new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Maximum = maxXValue < 0.1 ? 1 : maxXValue,
                AbsoluteMaximum = maxXValue < 0.1 ? 1 : maxXValue,
                Minimum = 0.0,
                AbsoluteMinimum = 0.0,
                AxislineColor = OxyColor.FromArgb(138, 0, 0, 0),
                TextColor = OxyColor.FromArgb(138, 0, 0, 0),
                TicklineColor = OxyColor.FromArgb(0, 0, 0, 0),
                MinorTicklineColor = OxyColors.Automatic,
                MajorGridlineStyle = LineStyle.Solid,
                IsZoomEnabled = false,
                IsAxisVisible = false,
            };
        }

        private PlotModel GetMiniPlotModel(Axis xAxis, Axis yAxis, Series series)
        {
            xAxis.Title = CommonResources.time;
            yAxis.Title = CommonResources.sum;

            PlotModel miniPlotModel = new PlotModel();
            miniPlotModel.Axes.Add(xAxis);
            miniPlotModel.Axes.Add(yAxis);
            miniPlotModel.Series.Add(series);
            miniPlotModel.PlotAreaBorderColor = OxyColor.FromArgb(0, 0, 0, 0);
            // OxyThickness takes left, top, right, bottom, so these margins extend the plot area
            // 11 units past the left and right edges and 8 below.
            miniPlotModel.PlotMargins = new OxyThickness(-11d, 0d, -11d, -8d);

            return miniPlotModel;
        }

        private PieSeries GetSliceSeries(PaymentData payment)
        {
            // Slices carry empty labels and the series text is transparent, so only colour tells
            // them apart; cash uses the same red as the area line. The decimal amounts are
            // converted to double for PieSlice.
            PieSlice cashSlice = new PieSlice("", Convert.ToDouble(payment.Cash))
            {
                Fill = OxyColor.Parse("#F04B56"),
            };

            PieSlice cashlessSlice = new PieSlice("", Convert.ToDouble(payment.Cashless))
            {
                Fill = OxyColor.Parse("#2196F3"),
            };
            PieSlice bonusSlice = new PieSlice("", Convert.ToDouble(payment.Bonus))
            {
                Fill = OxyColor.Parse("#3D9915"),
            };
            PieSlice otherSlice = new PieSlice("", Convert.ToDouble(payment.Other))
            {
                Fill = OxyColor.Parse("#FFCD56"),
            };

            // The slice order is cash, cashless, bonus, other. Diameter 0.9 draws the pie slightly
            // smaller than the full available size.
            return new PieSeries
            {
                Slices = { cashSlice, cashlessSlice, bonusSlice, otherSlice },
                Diameter = 0.9,
                FontSize = 16,
                TextColor = OxyColors.Transparent
            };
        }
    }
}
