/*
 * Keeps a rectangular grid of cells, each with its coordinate and a free flag, stored in one
 * row-major array. FillCircle marks a roughly circular area as taken and UpdateGridPool collects
 * the cells still free into a list. The scale conversions map between grid units and world units
 * by one factor.
 */
using System;
using UnityEngine;

namespace GarneRa.utility
{
    public class GridPoint
    {
        public Point coord;
        public bool free;

        public GridPoint(int _x, int _y)
        {
            free = true;
            coord = new Point(_x, _y);
        }
    }

    public class Grid2D
    {
        public GridPoint[] GridXy;
        public System.Collections.ArrayList FreeGrid = new System.Collections.ArrayList();
        private readonly float m_gridScale;

        public Grid2D(float _gridScale, int _sizeX, int _sizeY)
        {
            // Cell (x, y) lives at index y * sizeX + x; callers must pass these same sizes to
            // UpdateGridPool and FillCircle.
            GridXy = new GridPoint[_sizeY * _sizeX];
            m_gridScale = _gridScale;

            for (var x = 0; x < _sizeX; ++x)
            {
                for (var y = 0; y < _sizeY; ++y)
                {
                    var gridIndex = y*_sizeX + x;

                    GridXy[gridIndex] = new GridPoint(x, y);
                }
            }
        }

        /// <summary>
        /// Fills the list passed in (FreeGrid, for one) with the free cells, clearing it first.
        /// </summary>
        public void UpdateGridPool(int _sizeX, int _sizeY, ref System.Collections.ArrayList _gridPoolXy)
        {
            _gridPoolXy.Clear();

            // Cells are added column by column, with x outer and y inner.
            for (var x = 0; x < _sizeX; ++x)
            {
                for (var y = 0; y < _sizeY; ++y)
                {
                    var gridIndex = y*_sizeX + x;

                    if (GridXy[gridIndex].free)
                        _gridPoolXy.Add(GridXy[gridIndex]);
                }
            }
        }

        public Vector3 ConvertGridToWorld(int _posX, int _posY, int _posZ)
        {
            return new Vector3(_posX*m_gridScale, _posY*m_gridScale, _posZ*m_gridScale);
        }

        public float ConvertGridToWorld(int _radius)
        {
            return _radius*m_gridScale;
        }

        public int ConvertWorldToGrid(float _radius)
        {
            // Truncates toward zero, e.g. scale 0.5 and 1.2 give 2.
            return (int) (_radius/m_gridScale);
        }

        public void FillCircle(int _posX, int _posY, int _radius, int _sizeX, int _sizeY)
        {
            var d = 2*_radius;
            for (var i = 0; i < d; ++i)
            {
                if ((_posY - _radius + i) >= 0 && (_posY - _radius + i) < _sizeY)
                {
                    // Row width scales the diameter by the square root of the cosine of the row's
                    // offset from the centre: with radius 2, rows 0 to 3 get widths 0, 3, 4 and 3.
                    // Radius 0 marks nothing.
                    var w = (int) (Math.Sqrt(Math.Cos(0.5 * Math.PI * (i - _radius) / _radius))*d);
                    var l = _posX - w/2;
                    // At the left edge, the width shrinks by the overhang and the span starts at
                    // column 0.
                    if (l < 0)
                    {
                        w += l;
                        l = 0;
                    }
                    // Trims the width so the span ends at column sizeX - 1.
                    if (l + w >= _sizeX)
                        w -= (l+w - _sizeX);

                    var rowStart = (_posY - _radius + i)*_sizeX + l;
                    for (var j = 0; j < w; ++j)
                    {
                        GridXy[rowStart + j].free = false;
                    }
                }
            }
        }
    }
}
