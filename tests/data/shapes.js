/**
 * Shapes and helpers.
 */

/**
 * Set before any class.
 */
this.early = 1;

/** How many shapes were made. */
var count /*: Number */ = 0;

/**
 * Adds two numbers.
 * @param a The first.
 * @param b The second.
 */
function add(a /*: Number */, b /*: Number */) /*: Number */ {
	return a + b;
}

/**
 * A point on the plane.
 * @constructor
 * @param x Across.
 * @param y Down.
 */
function Point(x /*: Number */, y /*: Number */) {
	this.x = x;
	this.y = y;
}

/**
 * The distance from the origin.
 */
Point.prototype.length = function() /*: Number */ {
	return Math.sqrt(this.x * this.x + this.y * this.y);
};

/**
 * Helpers for shapes.
 */
var Shapes = {
	/**
	 * Makes a point.
	 * @param x Across.
	 */
	make: function(x /*: Number */) /*: Point */ {
		return new Point(x, 0);
	}
};

/**
 * Repeats the string.
 * @param n How many times.
 */
String.prototype.repeatTimes = function(n /*: Number */) /*: String */ {
	return new Array(n + 1).join(this);
};

/**
 * Makes the default point.
 */
makeDefault = function() {
	return new Point(0, 0);
};

/**
 * The default size.
 */
size = 1;

/**
 * A mark on the number line.
 * @constructor
 */
function Num() {
}

/**
 * Twice the mark.
 */
Num.prototype.twice = function() /*: Number */ {
};
