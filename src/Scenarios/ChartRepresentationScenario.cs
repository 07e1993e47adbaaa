/*
 * Defines a fixed catalogue of dashboard chart widgets for scenarios to pick from. GetAllCharts
 * returns four definitions. Each has a widget path, a chart type and its representations, and each
 * representation pairs an Id with a representation type, a display name, an icon class and a value
 * type. The definition classes form an inheritance chain: ComponentDefinition carries Path,
 * ChartBaseDefinition adds Type, and ChartDefinition adds Representations. All of them expose
 * public fields, not properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torvonix.Core.PageObjects.Scenarios
{
    public class ChartRepresentationScenario
    {
        /// <summary>
        /// A new list is built on each call, so a caller can change or filter the result without
        /// affecting what later calls return. The list holds the data series widget, the single
        /// value widget, the timeline widget and the tree map widget, in that order. Two of them,
        /// data series and tree map, use ChartType.Series, so filtering by Type alone returns both.
        /// </summary>
        public static List<ChartDefinition> GetAllCharts()
        {
            return new List<ChartDefinition> {
                //Series Charts Definition
                new ChartDefinition() {
                    // Path is a slash-separated string whose last two segments repeat the widget
                    // name, once as a folder and once as the file.
                    Path = "torvonix.core.dashboards/src/widgets/dataSeriesWidget/dataSeriesWidget",
                    Type = ChartType.Series,
                    Representations = new List<ChartRepresentation> {
                        new ChartRepresentation {
                            // The data series Ids run from "1" to "5". The list representation is
                            // the only one of the five whose ValueType is String; the other four
                            // are Number.
                            Id = "1",
                            Type = ChartRepresentationType.ColumnsSeries,
                            Name = "Vertical Bars",
                            IconClass = "icon-core-st-sm-kpiverticalbarchart",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "2",
                            Type = ChartRepresentationType.AreaSeries,
                            Name = "Area",
                            IconClass = "icon-core-st-sm-kpiareachart",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "3",
                            Type = ChartRepresentationType.LineSeries,
                            Name = "Line",
                            IconClass = "icon-core-st-sm-kpilinechart",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "4",
                            Type = ChartRepresentationType.Donut,
                            Name = "Donut",
                            IconClass = "icon-core-st-sm-kpipiechart",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "5",
                            Type = ChartRepresentationType.List,
                            Name = "List",
                            IconClass = "icon-core-st-sm-kpilist",
                            ValueType = ChartValueType.String
                        }
                    }
                },
                //Single Charts Definition
                new ChartDefinition {
                    Path = "torvonix.core.dashboards/src/widgets/dataValueWidget/dataValueWidget",
                    Type = ChartType.Single,
                    Representations = new List<ChartRepresentation> {
                        new ChartRepresentation {
                            // The single value Ids cover "0" to "11" with each value used once,
                            // but they are listed out of numeric order (0, 1, 3, 2, 10, 9, 4, 5,
                            // 6, 7, 8, 11). Find a representation by its Id, not by its position
                            // in the list. Id "1" also appears in the data series list, so an Id
                            // is unique only within one definition. The "Delta Percentage display"
                            // entry has an empty IconClass.
                            Id = "0",
                            Type = ChartRepresentationType.Number,
                            Name = "Value display",
                            IconClass = "icon-core-st-sm-KPIValue",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "1",
                            Type = ChartRepresentationType.DeltaArrow,
                            Name = "Delta indicator",
                            IconClass = "icon-core-st-sm-KPIDelta",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "3",
                            Type = ChartRepresentationType.Delta,
                            Name = "Delta Percentage display",
                            IconClass = "",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "2",
                            Type = ChartRepresentationType.NumberDelta,
                            Name = "Number & Delta indicator",
                            IconClass = "icon-core-st-sm-KPIDeltaindicator",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "10",
                            Type = ChartRepresentationType.FullCircle,
                            Name = "Full Circle",
                            IconClass = "icon-core-st-sm-KPICiclechart",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "9",
                            Type = ChartRepresentationType.HalfCircle,
                            Name = "Half Circle",
                            IconClass = "icon-core-st-sm-kpihalfcirclechart",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "4",
                            Type = ChartRepresentationType.RadialGauge,
                            Name = "Radial Gauge",
                            IconClass = "icon-core-st-sm-kpiradialgauge",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "5",
                            Type = ChartRepresentationType.LinearGauge,
                            Name = "Linear Gauge",
                            IconClass = "icon-core-st-sm-kpilineargauge",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "6",
                            Type = ChartRepresentationType.BulletGauge,
                            Name = "Bullet Linear Gauge",
                            IconClass = "icon-core-st-sm-kpibulletgauge",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "7",
                            Type = ChartRepresentationType.ProgressBar,
                            Name = "Progress Bar",
                            IconClass = "icon-core-st-sm-kpiprogressbar",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "8",
                            Type = ChartRepresentationType.VerticalBar,
                            Name = "Vertical Bar",
                            IconClass = "icon-core-st-sm-kpiverticalbar",
                            ValueType = ChartValueType.Number
                        },
                        new ChartRepresentation {
                            Id = "11",
                            Type = ChartRepresentationType.Thermometer,
                            Name = "Thermometer",
                            IconClass = "icon-core-st-sm-kpitemperature",
                            ValueType = ChartValueType.Number
                        }
                    }
                },
                //Timeline Charts Definition
                new ChartDefinition()
                {
                    Path = "torvonix.core.dashboards/src/widgets/timelineChartWidget/timelineChartWidget",
                    Type = ChartType.Timeline,
                    Representations = new List<ChartRepresentation> {
                        new ChartRepresentation {
                            // The timeline and tree map representations use text Ids instead of
                            // numbers. The timeline's ValueType is String, while the tree map's is
                            // Number.
                            Id = "torvonix-timeline-chart",
                            Type = ChartRepresentationType.TimeLine,
                            Name = "Timeline Chart",
                            IconClass = "icon-core-st-sm-kpistatetimeline",
                            ValueType = ChartValueType.String
                        }
                    }
                },
                //Custom widget TreeMap Chart
                new ChartDefinition()
                {
                    Path = "torvonix.core.dashboards/src/widgets/treeMapChartWidget/treeMapChartWidget",
                    Type = ChartType.Series,
                    Representations = new List<ChartRepresentation> {
                        new ChartRepresentation {
                            // The tree map is the only representation in its definition, but its
                            // definition shares ChartType.Series with the data series widget.
                            Id = "torvonix-treeMap-chart",
                            Type = ChartRepresentationType.TreeMap,
                            Name = "Tree Map Chart Widget",
                            IconClass = "icon-core-st-sm-kpitreemap",
                            ValueType = ChartValueType.Number
                        }
                    }
                }
            };
        }
    }

    /// <summary>
    /// One selectable form of a chart. The Id is a string, so numeric and text Ids can sit in the
    /// same list.
    /// </summary>
    public class ChartRepresentation
    {
        /// <summary>
        /// Unique only within the Representations list of a single definition, as the repeated "1"
        /// shows.
        /// </summary>
        public string Id;
        public ChartRepresentationType Type;
        public string Name;
        public string IconClass;
        public ChartValueType ValueType;
    }

    /// <summary>
    /// A chart widget together with all the representations it can switch between.
    /// </summary>
    public class ChartDefinition : ChartBaseDefinition
    {
        public List<ChartRepresentation> Representations;
    }

    /// <summary>
    /// Adds the chart type to the widget path inherited from ComponentDefinition.
    /// </summary>
    public class ChartBaseDefinition : ComponentDefinition
    {
        public ChartType Type;
    }

    /// <summary>
    /// Root of the definition chain; it holds only the widget path.
    /// </summary>
    public class ComponentDefinition
    {
        /// <summary>
        /// The path of the widget, in slash-separated form.
        /// </summary>
        public string Path;
    }
}
